using System;
using System.Globalization;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A random series id and a position in that series: timestamps and change ids are made of it.
    /// Next keeps the series and counts on, so values of one series can be ordered; values of
    /// different series are only ever equal or not. Formats as "series:sequence".
    /// </summary>
    public sealed class RandomSequence : IEquatable<RandomSequence>
    {
        public Guid Random { get; }

        public long Sequence { get; }

        public RandomSequence(Guid random, long sequence)
        {
            Random = random;
            Sequence = sequence;
        }

        public static RandomSequence CreateNew() => new RandomSequence(Guid.NewGuid(), 1);

        public RandomSequence Next() => new RandomSequence(Random, Sequence + 1);

        public string Format() => Random.ToString("N") + ":" + Sequence.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Null for null: a timeline without changes has no last change id.
        /// </summary>
        public static RandomSequence Parse(string value)
        {
            if (value == null)
                return null;
            var separator = value.IndexOf(':');
            if (separator < 0)
                throw new FormatException($"Invalid random sequence '{value}'.");
            return new RandomSequence(Guid.ParseExact(value.Substring(0, separator), "N"),
                long.Parse(value.Substring(separator + 1), NumberStyles.None, CultureInfo.InvariantCulture));
        }

        public bool IsEqualOrGreaterThan(RandomSequence other) =>
            other != null && Random == other.Random && Sequence >= other.Sequence;

        public bool Equals(RandomSequence other) =>
            other != null && Random == other.Random && Sequence == other.Sequence;

        public override bool Equals(object obj) => Equals(obj as RandomSequence);

        public override int GetHashCode() => HashCode.Combine(Random, Sequence);

        public override string ToString() => Format();
    }
}

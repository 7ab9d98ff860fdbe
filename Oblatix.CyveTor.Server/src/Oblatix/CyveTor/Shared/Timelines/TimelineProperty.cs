/*
 * A named string value on a timeline, flagged as public or not; Create builds one in a single
 * expression.
 */
namespace Oblatix.CyveTor.Shared.Timelines
{
    public class TimelineProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsPublic { get; set; }

        public static TimelineProperty Create(string name, string value, bool isPublic) => new TimelineProperty
        {
            Name = name,
            Value = value,
            IsPublic = isPublic
        };
    }
}

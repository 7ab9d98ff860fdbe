/*
 * Wraps a DateTime cut to midnight, so two values for the same day are equal whatever time of day
 * they were built from. Comparison, hashing, weekday and text all go through that stored DateTime.
 */
using System;

namespace Oblatix.CyveTor.Shared
{
    /// <summary>
    /// A calendar day without a time of day.
    /// </summary>
    public readonly struct Date : IEquatable<Date>, IComparable<Date>
    {
        private readonly DateTime _value;

        public Date(int year, int month, int day)
        {
            _value = new DateTime(year, month, day);
        }

        public Date(DateTime dateTime)
        {
            // Only the time of day is dropped; the DateTime's Kind is kept.
            _value = dateTime.Date;
        }

        /// <summary>
        /// Uses the machine's local date.
        /// </summary>
        public static Date Today => new Date(DateTime.Today);

        public int Year => _value.Year;

        public DayOfWeek DayOfWeek => _value.DayOfWeek;

        public DateTime StartDateTime() => _value;

        public Date AddDays(int days) => new Date(_value.AddDays(days));

        /// <summary>
        /// The day itself or the last day before it that is the given first day of the week.
        /// </summary>
        public Date WeekStartDate(DayOfWeek firstDayOfWeek) => AddDays(-(((int)DayOfWeek - (int)firstDayOfWeek + 7) % 7));

        /// <summary>
        /// DateTime equality compares ticks and ignores Kind, so days built from Utc and Local
        /// values on the same calendar date are equal.
        /// </summary>
        public bool Equals(Date other) => _value == other._value;

        public override bool Equals(object obj) => obj is Date other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public int CompareTo(Date other) => _value.CompareTo(other._value);

        /// <summary>
        /// No culture is passed, so the current culture applies to the formatting.
        /// </summary>
        public override string ToString() => _value.ToString("yyyy-MM-dd");

        public static bool operator ==(Date a, Date b) => a.Equals(b);

        public static bool operator !=(Date a, Date b) => !a.Equals(b);

        public static bool operator <(Date a, Date b) => a._value < b._value;

        public static bool operator >(Date a, Date b) => a._value > b._value;

        public static bool operator <=(Date a, Date b) => a._value <= b._value;

        public static bool operator >=(Date a, Date b) => a._value >= b._value;
    }
}

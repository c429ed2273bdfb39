/*
 * Extension helpers for DateTime: day and range tests, minute arithmetic, rounding to tens of
 * minutes, interval widening and conversion to local time. Bounds differ between methods: IsToday
 * includes today's midnight but not the next one, IsBetween excludes both ends, IsAbout is strict,
 * and the clamped minute helpers stop at top or bottom. Now, Today and Yesterday read the local
 * clock.
 */
using System;
using System.Globalization;

// ReSharper disable once CheckNamespace

namespace Galvetix.Base.Utils
{
    public class DateTimeUtils
    {
    }

    public static class DateTimeExtension
    {
        public static bool IsToday(this DateTime date)
        {
            // DateTime comparison ignores Kind, so a UTC value is compared by its clock time
            // against local today.
            return (date >= Today && date < Today.AddDays(1));
        }

        public static bool DateHasValue(this DateTime? date)
        {
            var result = date.HasValue && date.Value.DateHasValue();
            return result;
        }

        public static bool DateHasValue(this DateTime date)
        {
            // Only DateTime.MinValue counts as having no value.
            var result = (date > DateTime.MinValue);
            return result;
        }

		public static DateTime AddTime(this DateTime date, DateTime time)
		{
			// Adds the time-of-day parts of time to date, so a date already past midnight gets
			// both times summed; for example, 08:00 plus a time of 02:30 gives 10:30.
			var dateTimeToReturn = date;
			dateTimeToReturn = dateTimeToReturn.AddHours(time.Hour);
			dateTimeToReturn = dateTimeToReturn.AddMinutes(time.Minute);
			dateTimeToReturn = dateTimeToReturn.AddSeconds(time.Second);
            dateTimeToReturn = dateTimeToReturn.AddMilliseconds(time.Millisecond);
            return dateTimeToReturn;
		}

		/// <summary>
		/// Determines whether or not the first date (this) is within the possibleDiff of the compareDate
		/// </summary>
		/// <param name="date">The date to check</param>
		/// <param name="compareDate">What to compare with</param>
		/// <param name="possibleDiff">How close is close enough</param>
		/// <returns></returns>
		public static bool IsAbout(this DateTime date, DateTime compareDate, TimeSpan possibleDiff)
		{
			var diff = date - compareDate;

			// Both spans are made absolute, so the order of the dates and the sign of possibleDiff
			// do not matter; a difference exactly equal to possibleDiff does not count.
			if (diff.Ticks < 0) diff = -diff;
			if (possibleDiff.Ticks < 0) possibleDiff = -possibleDiff;

			return (diff < possibleDiff);
		}

        /// <summary>
        /// Determines whether or not the first date (this) is within the range
        /// </summary>
        /// <param name="date"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public static bool IsBetween(this DateTime date, DateTime fromDate, DateTime toDate)
        {
            return date < toDate && date > fromDate;
        }

        /// <summary>
        /// Converts to local time if the DateTime is not already local.
        /// UTC values are converted, values of unspecified kind are marked as local.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime ToLocalIfNot(this DateTime date)
        {
            if (date.Kind == DateTimeKind.Utc)
                return date.ToLocalTime();

            // SpecifyKind changes only the Kind; the clock time is not shifted.
            if (date.Kind == DateTimeKind.Unspecified)
                return DateTime.SpecifyKind(date, DateTimeKind.Local);

            return date;
        }

        public static DateTime? ToLocalIfNot(this DateTime? date)
        {
            if (!date.HasValue)
                return null;

            if (date.Value.Kind == DateTimeKind.Utc)
                return date.Value.ToLocalTime();

            if (date.Value.Kind == DateTimeKind.Unspecified)
                return DateTime.SpecifyKind(date.Value, DateTimeKind.Local);

            return date;
        }

        public static DateTime Now
        {
            get
            {
                return DateTime.Now;
            }
        }

        public static DateTime Today
        {
            get
            {
                return DateTime.Today;
            }
        }

        public static DateTime Yesterday
        {
            get
            {
                return DateTime.Today.Date.AddDays(-1);
            }
        }

        public static DateTime RoundToMinute(this DateTime date)
        {
            // Rounds the minute to the nearest multiple of ten. For 14:37, RoundToTens gives 40,
            // so 3 minutes are added to reach 14:40. For 14:34 it gives 30, so 4 minutes are
            // subtracted to reach 14:30. Seconds are kept.
            var minutesToRound = RoundToTens(date.Minute) - date.Minute;
            if (minutesToRound == 0)
            {
                return date;
            }

            return minutesToRound > 0 ?
                date.AddMinutes(minutesToRound) :
                SubtractMinutes(date, Math.Abs(minutesToRound));
        }

        private static int RoundToTens(this int val)
        {
            // Math.Round rounds halves to even, so minute 25 (2.5) becomes 20 and minute 35 (3.5)
            // becomes 40. Minute 55 becomes 60, which carries into the next hour.
            return (int)(Math.Round(val/10.0)*10);
        }

        public static DateTime AddMinutes(this DateTime date, int interval)
        {
            return date.Add(new TimeSpan(0, 0, interval, 0));
        }

        public static DateTime AddMinutes(this DateTime date, int interval, DateTime top)
        {
            var newDate = date.AddMinutes(interval);
            // The result never goes past top; for example, 10:50 plus 20 minutes with a top of
            // 11:00 gives 11:00.
            return (newDate < top) ? newDate : top;
        }

        public static DateTime SubtractMinutes(this DateTime date, int interval)
        {
            return date.Subtract(new TimeSpan(0, 0, interval, 0));
        }

        public static DateTime SubtractMinutes(this DateTime date, int interval, DateTime bottom)
        {
            var newDate = SubtractMinutes(date, interval);
            return (newDate >= bottom) ? newDate : bottom;
        }

        public static DateTime StartOfDay(this DateTime date)
        {
            return date.Date;
        }

        public static DateTime EndOfDay(this DateTime date)
        {
            // Returns midnight at the start of the next day, not the last moment of this day.
            return (StartOfDay(date)).Add(new TimeSpan(1, 0, 0, 0));
        }

        public static DateTime FixInterval(this DateTime lDate, DateTime rDate, int interval = 30)
        {
            var ticks = rDate.Ticks - lDate.Ticks;
            var tSpan = new TimeSpan(ticks);
            // Whole minutes from lDate to rDate, truncated, are compared with interval. With lDate
            // 10:00, rDate 10:20 and interval 30, 20 is less than 30, so the result is 09:30. An
            // rDate before lDate gives a negative count and always moves lDate back.
            return (int) (tSpan.TotalMinutes) < interval ? lDate.SubtractMinutes(interval) : lDate;
        }

        public static DateTime FixInterval(this DateTime lDate, DateTime? rDate, int interval = 30)
        {
            return rDate.DateHasValue() ? lDate.FixInterval(rDate.Value, interval) : lDate;
        }

        public static DateTime? FixInterval(this DateTime? lDate, DateTime? rDate, int interval = 30)
        {
            if (lDate.DateHasValue())
            {
                // A missing or MinValue lDate gives null; a missing rDate returns lDate unchanged.
                return rDate.DateHasValue() ? lDate.Value.FixInterval(rDate.Value, interval) : lDate.Value;
            }
            return null;
        }


        public static DateTime MinValueSql
        {
            get { return new DateTime(1753, 1, 1); }
        }

        public static DateTime MaxValueSql
        {
            // Midnight at the start of that day, so later times on the same day exceed it.
            get { return new DateTime(9999, 12, 31); }
        }


        public static string ToInvariantString(this DateTime date)
        {
            return date.ToString(CultureInfo.InvariantCulture);
        }
    }
}

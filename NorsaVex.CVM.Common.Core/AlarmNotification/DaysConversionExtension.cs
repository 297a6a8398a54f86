using System;

namespace NorsaVex.CVM.Common.Core.AlarmNotification
{
    /// <summary>
    /// Provides extension methods for Weekdays convertion methods from <see cref="System.DayOfWeek"/> to <see cref="Weekdays"/>.
    /// </summary>
    public static class DaysConversionExtension
    {
        /// <summary>
        /// Converts a <see cref="System.DayOfWeek"/> to a <see cref="Weekdays"/>.
        /// </summary>
        /// <param name="day">DayOfWeek <see cref="System.DayOfWeek"/></param>
        /// <returns>Weekdays <see cref="Weekdays"/>></returns>
        public static Weekdays ToWeekDays(this DayOfWeek day)
        {
            // Maps System.DayOfWeek, where Sunday is 0, onto Weekdays, where Monday is 1 and
            // Sunday is 7. Sunday is the only value whose number changes.
            switch (day)
            {
                case DayOfWeek.Sunday:
                    return Weekdays.Sunday;
                case DayOfWeek.Monday:
                    return Weekdays.Monday;
                case DayOfWeek.Tuesday:
                    return Weekdays.Tuesday;
                case DayOfWeek.Wednesday:
                    return Weekdays.Wednesday;
                case DayOfWeek.Thursday:
                    return Weekdays.Thursday;
                case DayOfWeek.Friday:
                    return Weekdays.Friday;
                case DayOfWeek.Saturday:
                    return Weekdays.Saturday;
                // Only reached for numbers outside 0 to 6; these become NoDay.
                default:
                    return Weekdays.NoDay;
            }
        }

        /// <summary>
        /// Converts <see cref="Weekdays"/> to a <see cref="System.DayOfWeek"/>.
        /// </summary>
        /// <param name="day">Weekdays <see cref="Weekdays"/></param>
        /// <returns>DayOfWeek <see cref="System.DayOfWeek"/></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static DayOfWeek ToDayOfWeek(this Weekdays day)
        {
            switch (day)
            {
                // NoDay has no matching day, so it maps to Monday; converting back then gives
                // Monday, not NoDay.
                case Weekdays.Monday:
                case Weekdays.NoDay:
                    return DayOfWeek.Monday;
                case Weekdays.Tuesday:
                    return DayOfWeek.Tuesday;
                case Weekdays.Wednesday:
                    return DayOfWeek.Wednesday;
                case Weekdays.Thursday:
                    return DayOfWeek.Thursday;
                case Weekdays.Friday:
                    return DayOfWeek.Friday;
                case Weekdays.Saturday:
                    return DayOfWeek.Saturday;
                case Weekdays.Sunday:
                    return DayOfWeek.Sunday;
                default:
                    // Only values that are not defined Weekdays members reach this, for example
                    // after an integer cast.
                    throw new ArgumentOutOfRangeException("day", day, null);
            }
        }
    }
}

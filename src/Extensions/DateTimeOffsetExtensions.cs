/*
 * Computes week boundaries and midday for a DateTimeOffset, keeping its offset; the week start
 * follows the culture's first day of the week.
 */
using System;
using System.Globalization;

namespace Daltatra.CaravanCore.Extensions
{
    public static class DateTimeOffsetExtensions
    {
        public static DateTimeOffset FirstDayOfWeek(this DateTimeOffset d, CultureInfo culture)
        {
            var diff = d.DayOfWeek - culture.DateTimeFormat.FirstDayOfWeek;
            // A negative difference wraps into 0..6: Sunday (0) minus Monday (1) gives -1, so 6
            // days back.
            if (diff < 0)
            {
                diff += 7;
            }
#pragma warning disable S3200 // O framework não disponibiliza outro método.
            return new DateTimeOffset(d.AddDays(-1 * diff).Date, d.Offset);
#pragma warning restore S3200
        }

        public static DateTimeOffset LastDayOfWeek(this DateTimeOffset d, CultureInfo culture)
        {
            return d.FirstDayOfWeek(culture).AddDays(6);
        }

        public static DateTimeOffset Midday(this DateTimeOffset d)
        {
            return d.Subtract(d.TimeOfDay).AddHours(12);
        }
    }
}

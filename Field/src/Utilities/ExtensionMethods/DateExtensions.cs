/*
 * Converts between nullable DateTime and the service's SimpleDate and SimpleDateTime types, and
 * compares them. Null maps to null in each direction, and the nullable overloads unwrap and
 * delegate to the non-nullable ones. SimpleDateTime holds minutes at most, so a DateTime at
 * 14:05:37 becomes 14:05 and comes back as 14:05:00.
 */
using System;
using Field.Service;

namespace Field.Utilities.ExtensionMethods
{
    public static class DateExtensions
    {
        public static DateTime? ToDateTime(this SimpleDateTime date)
        {
            if (date == null)
            {
                return null;
            }
            else
            {
                // Seconds are fixed at zero. The DateTime constructor throws
                // ArgumentOutOfRangeException for out-of-range parts such as Month 0.
                return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
            }
        }

        public static DateTime? ToDateTime(this SimpleDate date)
        {
            if(date == null)
            {
                return null;
            }
            else
            {
                // The result is midnight of that day.
                return new DateTime(date.Year, date.Month, date.Day);
            }
        }

        public static SimpleDate ToSimpleDate(this DateTime? date)
        {
            if(date == null)
            {
                return null;
            }
            else
            {
                return date.Value.ToSimpleDate();
            }
        }

        public static SimpleDate ToSimpleDate(this DateTime date)
        {
            return new SimpleDate()
            {
                Day = date.Day,
                Month = date.Month,
                Year = date.Year
            };
        }

        public static SimpleDateTime ToSimpleDateTime(this DateTime? date)
        {
            if (date == null)
            {
                return null;
            }
            else
            {
                return date.Value.ToSimpleDateTime();
            }

        }

        public static SimpleDateTime ToSimpleDateTime(this DateTime date)
        {
            // Seconds, milliseconds and DateTimeKind are not carried over.
            return new SimpleDateTime()
            {
                Day = date.Day,
                Month = date.Month,
                Year = date.Year,
                Hour = date.Hour,
                Minute = date.Minute
            };
        }

        /// <summary>
        /// Only day, month and year are compared, so the time of day in other is ignored.
        /// </summary>
        public static Boolean IsEqual(this SimpleDate date, DateTime? other)
        {

            if (date == null && other != null)
            {
                return false;
            }

            if (date != null && other == null)
            {
                return false;
            }

            // When both are null, each lifted comparison is null == null, which is true, so two
            // nulls count as equal.
            if (other?.Day == date?.Day && other?.Month == date?.Month && other?.Year == date?.Year)
            {
                return true;
            }

            return false;
        }

        public static bool IsEqual(this SimpleDateTime date, DateTime? other)
        {
            if (date == null && other != null)
            {
                return false;
            }

            if (date != null && other == null)
            {
                return false;
            }

            // Seconds and milliseconds of other are ignored, so 14:05:00 and 14:05:59 compare
            // equal.
            if (other?.Day == date?.Day && other?.Month == date?.Month && other?.Year == date?.Year && other?.Hour == date?.Hour && other?.Minute == date?.Minute)
            {
                return true;
            }

            return false;
        }
    }
}

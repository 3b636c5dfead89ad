/*
 * Builds named date ranges from the local clock and carries them as start/end pairs.
 * DateTimeHelper.GetInterval turns a DateIntervalType into a start at 00:00 and an end one second
 * before a following midnight. DateIntervalPreset calls it once when it is constructed and keeps
 * the result. DateInterval only holds and formats a pair it is given, and the Normalize methods
 * snap any time to the same 00:00:00 and 23:59:59 bounds.
 */
using System;

namespace CroplandWpf.Helpers
{
    /// <summary>
    /// Интервал дат
    /// </summary>
    public struct DateInterval
    {
        /// <summary>
        /// Дата/время начала интервала
        /// </summary>
        public DateTime Start;
        /// <summary>
        /// Дата/время окончания интервала
        /// </summary>
        public DateTime End;
        /// <summary>
        /// Формат строкового отображения интервала дат
        /// </summary>
        public string Format;

        public DateInterval(DateTime start, DateTime end, string format = "dd MMMM yyyy")
        {
            Start = start;
            End = end;
            Format = format;
        }
        /// <summary>
        /// A null, empty or whitespace format falls back to DateTime.ToString() in the current
        /// culture; otherwise both ends use dateFormat.
        /// </summary>
        public string GetFormattedValue(string dateFormat)
        {
            string startText = string.IsNullOrWhiteSpace(dateFormat) ? Start.ToString() : Start.ToString(dateFormat);
            string endText = string.IsNullOrWhiteSpace(dateFormat) ? End.ToString() : End.ToString(dateFormat);

            return String.Format("{0} - {1}", startText, endText);
        }

        public override string ToString()
        {
            return String.Format("{0} - {1}", Start.ToString(Format), End.ToString(Format));
        }
    }

    public static class DateTimeHelper
    {

        /// <summary>
        /// Both outputs begin as DateTime.MinValue, and that is what a type without a case here
        /// returns.
        /// </summary>
        public static void GetInterval(DateIntervalType intervalType, out DateTime start, out DateTime end)
        {
            start = default(DateTime);
            end = default(DateTime);

            DateTime dtNow = DateTime.Now;
            switch (intervalType)
            {

                case DateIntervalType.Today:

                    start = dtNow.Date;

                    // Next midnight minus one second gives 23:59:59, the end bound every case
                    // uses.
                    end = start.AddDays(1).AddSeconds(-1);

                    break;


                case DateIntervalType.Yesterday:

                    start = dtNow.Date.AddDays(-1).Date;

                    end = dtNow.Date.AddSeconds(-1);

                    break;


                case DateIntervalType.ThisWeek:

                    // Shifts back by the days since Monday (Sunday counts as 6), so the week runs
                    // Monday to Sunday. Example: Wednesday the 10th (DayOfWeek 3) gives Monday the
                    // 8th 00:00 to Sunday the 14th 23:59:59.
                    start = dtNow.Date.AddDays(-1 * (((int)dtNow.DayOfWeek + 6) % 7));

                    end = start.AddDays(7).AddSeconds(-1);

                    break;


                case DateIntervalType.ThisMonth:

                    start = new DateTime(dtNow.Year, dtNow.Month, 1);

                    end = start.AddMonths(1).AddSeconds(-1);

                    break;


                case DateIntervalType.LastMonth:

                    // AddMonths(-1) crosses the year boundary, so in January the start is 1
                    // December of the previous year.
                    start = new DateTime(dtNow.Year, dtNow.Month, 1).AddMonths(-1);

                    end = new DateTime(dtNow.Year, dtNow.Month, 1).AddSeconds(-1);

                    break;

                case DateIntervalType.LastWeek:

                    // Example: Wednesday the 10th gives 10 - 2 - 7 = Monday the 1st, ending Sunday
                    // the 7th 23:59:59.
                    start = dtNow.Date.AddDays(-1 * (((int)dtNow.DayOfWeek + 6) % 7)).AddDays(-7);

                    end = start.AddDays(7).AddSeconds(-1);

                    break;

                case DateIntervalType.Last7Days:

                    // Seven days back through tonight spans eight calendar days: on the 10th the
                    // range is the 3rd 00:00 to the 10th 23:59:59. The 14- and 30-day cases work
                    // the same way.
                    start = dtNow.Date.AddDays(-7);

                    end = dtNow.Date.AddDays(1).AddSeconds(-1);

                    break;

                case DateIntervalType.Last14Days:

                    start = dtNow.Date.AddDays(-14);

                    end = dtNow.Date.AddDays(1).AddSeconds(-1);

                    break;

                case DateIntervalType.Last30Days:

                    start = dtNow.Date.AddDays(-30);

                    end = dtNow.Date.AddDays(1).AddSeconds(-1);

                    break;

            }
        }


        public static DateTime NormalizeIntervalStart(DateTime dt)
        {
            // Removing the whole time of day gives midnight: 14:30 has TotalSeconds 52200, and
            // subtracting it gives 00:00 of the same date.
            if (dt.TimeOfDay.TotalSeconds != 0)

                dt = dt.AddSeconds(-dt.TimeOfDay.TotalSeconds);

            return dt;
        }

        public static DateTime NormalizeIntervalEnd(DateTime dt)
        {
            TimeSpan maxTimeOfDay = new TimeSpan(23, 59, 59);

            // Adds the gap up to 23:59:59, for example 57599 seconds from 08:00; inside the last
            // second the gap is negative and the time moves back.
            if (dt.TimeOfDay != maxTimeOfDay)

                dt = dt.AddSeconds((maxTimeOfDay - dt.TimeOfDay).TotalSeconds);

            return dt;
        }
    }

    public class DateIntervalPreset
    {
        /// <summary>
        /// Тип интервала дат
        /// </summary>
        public DateIntervalType Type { get; private set; }
        public string FriendlyName { get; set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        public DateIntervalPreset(DateIntervalType type, string friendlyName = "")
        {
            Type = type;
            FriendlyName = friendlyName;
            // Computed once from the clock at construction; Start and End do not follow a change
            // of day afterwards.
            DateTimeHelper.GetInterval(Type, out DateTime start, out DateTime end);

            Start = start;
            End = end;
        }

        public void GetValues(out DateTime start, out DateTime end)
        {
            start = Start;
            end = End;
        }

        /// <summary>
        /// An overload, not an override of object.Equals, comparing both ends tick for tick.
        /// </summary>
        public bool Equals(DateTime start, DateTime end)
        {
            return start.Equals(Start) && end.Equals(End);
        }


        public override string ToString()
        {
            // Uses the default DateTime format; FriendlyName is not part of the text.
            return $"{Start} - {End}";
        }

    }
}

/*
 * Helpers for date and time strings: a weekday index to a Chinese weekday character, parse checks,
 * whole-day spans, formatting, and whether a clock time falls in any of a set of six-hour windows.
 * GetDateDays and ToDateTime call IsDate first. Text that DateTime.Parse rejects, or a date not
 * after the 1900 floor, therefore yields the caller's Default instead of an exception.
 */
using System;

namespace Dalnovia.Common
{
    /// <summary>
    /// Data Time
    /// </summary>
    public class DataTime
    {
        /// <summary>
        /// To week
        /// </summary>
        public static string ToWeek(string Week)
        {
            // Index 0 is Sunday, matching DayOfWeek numbering; a value outside 0–6 throws
            // IndexOutOfRangeException.
            string[] weekDay = { "日", "一", "二", "三", "四", "五", "六" };
            return weekDay[Convert.ToInt32(Week)];
        }

        /// <summary>
        /// Is Date
        /// </summary>
        /// <param name="myDate"></param>
        /// <returns></returns>
        public static bool IsDate(string myDate)
        {
            bool result;
            try
            {
                DateTime.Parse(myDate);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Get Date Days
        /// </summary>
        /// <param name="StartDateTime"></param>
        /// <param name="EndDateTime"></param>
        /// <param name="Default"></param>
        /// <returns></returns>
        public static string GetDateDays(string StartDateTime, string EndDateTime, string Default)
        {
            if (IsDate(StartDateTime) && IsDate(EndDateTime))
            {
                if (Convert.ToDateTime(StartDateTime) > Convert.ToDateTime("1900-01-01") && Convert.ToDateTime(EndDateTime) > Convert.ToDateTime("1900-01-01"))
                {
                    // The ticks are wrapped as TimeSpans so they can be subtracted. Duration makes
                    // the result non-negative, so argument order does not matter. Days truncates,
                    // so two moments 2 days 12 hours apart give "2".
                    TimeSpan dt1 = new TimeSpan(Convert.ToDateTime(StartDateTime).Ticks);
                    TimeSpan dt2 = new TimeSpan(Convert.ToDateTime(EndDateTime).Ticks);
                    TimeSpan dt3 = dt1.Subtract(dt2).Duration();
                    return dt3.Days.ToString();
                }
                else
                {
                    return Default;
                }
            }
            return Default;
        }

        /// <summary>
        /// To DateTime
        /// </summary>
        /// <param name="Date"></param>
        /// <param name="Format"></param>
        /// <param name="Default"></param>
        public static string ToDateTime(string Date, string Format, string Default)
        {
            if (IsDate(Date))
            {
                return Convert.ToDateTime(Date) > Convert.ToDateTime("1900-01-01") ? Convert.ToDateTime(Date).ToString(Format) : Default;
            }
            return Default;
        }

        /// <summary>
        /// Is Existence
        /// </summary>
        /// <param name="Times"></param>
        /// <param name="Time"></param>
        /// <returns></returns>
        public static bool IsExistence(string Times, string Time)
        {
            // Times is a comma-separated list of hours such as "12,18,24" and Time is "HH:mm". An
            // empty list returns false and a null one throws.
            var Check = false;
            if (!Times.Equals(""))
            {
                var TimeList = Times.Split(',');
                DateTime NowDate = DateTime.Now;
                DateTime NowDateS = DateTime.Now;
                // Time is spliced into the format pattern, where its digits are copied literally,
                // so "14:30" yields today at 14:30:00.
                DateTime NowDateS2 = Convert.ToDateTime(NowDate.ToString("yyyy-MM-dd " + Time + ":00"));
                foreach (string str in TimeList)
                {
                    if (str == "24")
                    {
                        // Hour "24" closes the window at 23:59:59, and its start becomes
                        // 17:59:59.001.
                        NowDateS = Convert.ToDateTime(NowDateS.ToString("yyyy-MM-dd 23:59:59"));
                        NowDate = NowDateS.AddHours(-6).AddMilliseconds(+1);
                    }
                    else
                    {
                        NowDateS = Convert.ToDateTime(NowDateS.ToString("yyyy-MM-dd " + str + ":00:00"));
                        NowDate = NowDateS.AddHours(-6);
                    }
                    // Each window excludes its start and includes its end. With "12,18" and
                    // "14:30", 06:00–12:00 misses, then 12:00–18:00 matches and the loop stops.
                    if ((NowDate < NowDateS2) && (NowDateS >= NowDateS2))
                    {
                        Check = true;
                        break;
                    }
                }
            }
            return Check;
        }
    }
}

/*
 * Static helpers that build, split, shift and compare DateTime values, tagging every returned
 * DateTime as Local kind. Dates are kept as midnight values, and times as values on January 1 of
 * DateTimeDefaults.NotNullYear, so two times compare by clock time alone. Small integer selectors
 * (1–3) pick which part to extract or which unit to measure. DateDiff and TimeDiff both map their
 * selector onto a code for DateTimeDiff. WorkDate is the only member with shared state: it reads
 * or writes the work date held by the Session singleton.
 */
using LannoVex.BL;
using System;
using System.Globalization;
using LannoVex.SQLite;
using MoonSharp.Interpreter;

namespace LannoVex.TL.LuaCore
{
    /// <summary>
    /// The class keeps no state of its own; only WorkDate touches shared data, through Session.
    /// </summary>
    class NativeDateTimeHelper
    {
        public static DateTime Today()
        {
            return DateTime.SpecifyKind(DateTime.Now.Date, DateTimeKind.Local); 
        }

        /// <summary>
        /// A null argument only returns the session work date (today unless a script set it) and
        /// leaves it unchanged. Any other value is stored in the session.
        /// </summary>
        public static DateTime WorkDate(String setWorkDate) { 
            
            if(setWorkDate==null)
            {
                return Session.GetInstance().WORKDATE;
            }

            // The string must match exactly, e.g. "2024-03-05"; any other shape throws
            // FormatException and leaves the stored work date unchanged.
            Session.GetInstance().WORKDATE = DateTime.SpecifyKind(DateTime.ParseExact(setWorkDate, "yyyy-MM-dd", CultureInfo.InvariantCulture), DateTimeKind.Local);

            return Session.GetInstance().WORKDATE;
        }

        public static DateTime Time()
        {
            var oldTime = DateTime.Now;
            // Milliseconds are kept here, unlike CreateTime, which can only set whole seconds.
            var newTime = new DateTime(DateTimeDefaults.NotNullYear, 1, 1, oldTime.Hour, oldTime.Minute, oldTime.Second, oldTime.Millisecond, DateTimeKind.Local);
            return newTime;
        }

        public static DateTime Dt2Date(DateTime dateTime)
        {
            // date return date.. hours, minute,millisecond=0
            var oldDT = dateTime;

            // The kind is only relabelled to Local; a UTC input is not converted to local time
            // first.
            return new DateTime(oldDT.Year, oldDT.Month, oldDT.Day, 0, 0, 0, 0, DateTimeKind.Local);
        }
        public static DateTime Dt2Time(DateTime dateTime)
        {
            // return time, year=NotNullYear, month 01, day=01
            var oldDT = dateTime;
            return new DateTime(DateTimeDefaults.NotNullYear, 1, 1,oldDT.Hour,oldDT.Minute,oldDT.Second,oldDT.Millisecond,DateTimeKind.Local);
        }

        public static int Date2DMY(DateTime date, int what)
        {
            switch (what) {
                case 1:
                    return date.Day;
                case 2:
                    return date.Month;
                case 3:
                    return date.Year;
                default:
                    // An unknown selector throws ArgumentNullException, not
                    // ArgumentOutOfRangeException, so callers catching by type must expect that.
                    throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed: [1=day, 2=month, 3=year]", what));
            }
        }

        public static int Date2DWY(DateTime date, int what)
        {
            switch (what)
            {
                case 1:
                    var ddd = (int)CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(date);
                    // DayOfWeek counts Sunday as 0, so Sunday becomes 7 and the result runs
                    // Monday=1 to Sunday=7.
                    return ddd==0?7:ddd;
                case 2:
                    // Weeks start on Monday, and week 1 is the first week with at least four days
                    // in the new year.
                    return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                case 3:
                    return date.Year;
                default:
                    throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed: [1=day, 2=week, 3=year]", what));
            }
        }

        public static DateTime CreateDateTime(DateTime date, DateTime time)
        {
            // Only hour, minute and second are taken from time, so its milliseconds are dropped;
            // the time part of date is discarded.
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second,DateTimeKind.Local);
        }

        public static DateTime CreateDate(int year, int month, int day)
        {
            // Out-of-range parts, such as month 13 or February 30, make the DateTime constructor
            // throw ArgumentOutOfRangeException.
            return new DateTime(year, month, day,0,0,0, DateTimeKind.Local);
        }
        public static DateTime CreateTime(int hours,int minutes,int seconds)
        {
            return new DateTime(DateTimeDefaults.NotNullYear,1,1,hours,minutes,seconds, DateTimeKind.Local);
        }

        public static DateTime ChangeDate(DateTime baseDate, int changeYear, int changeMonth, int changeDay)
        {
            var tmpDt = baseDate;
            // The order years, months, days changes results near month ends: 2023-01-30 plus 1
            // month and 1 day gives Feb 28, then Mar 1; adding the day first would give Jan 31,
            // then Feb 28.
            tmpDt=tmpDt.AddYears(changeYear);
            tmpDt=tmpDt.AddMonths(changeMonth);
            return DateTime.SpecifyKind(tmpDt.AddDays(Convert.ToDouble(changeDay)), DateTimeKind.Local);
        }
        public static DateTime ChangeTime(DateTime baseTime, int changeHours, int changeMinutes, int changeSeconds)
        {
            var tmpDt = baseTime;
            // Time values carry a real date, so going past midnight moves that date rather than
            // wrapping within the day.
            tmpDt = tmpDt.AddHours(Convert.ToDouble(changeHours));
            tmpDt=tmpDt.AddMinutes(Convert.ToDouble(changeMinutes));
            return DateTime.SpecifyKind(tmpDt.AddSeconds(Convert.ToDouble(changeSeconds)), DateTimeKind.Local);

        }
        public static DateTime ChangeDateTime(DateTime baseDate, int changeYear, int changeMonth, int changeDay, int changeHours, int changeMinutes, int changeSeconds)
        {
            var tmpDt = baseDate;
            tmpDt=tmpDt.AddYears(changeYear);
            tmpDt=tmpDt.AddMonths(changeMonth);
            tmpDt=tmpDt.AddDays(Convert.ToDouble(changeDay));
            tmpDt=tmpDt.AddHours(Convert.ToDouble(changeHours));
            tmpDt=tmpDt.AddMinutes(Convert.ToDouble(changeMinutes));
            return DateTime.SpecifyKind(tmpDt.AddSeconds(Convert.ToDouble(changeSeconds)), DateTimeKind.Local);
        }

        /// <summary>
        /// Selectors 1–3 go through to DateTimeDiff unchanged, so they mean years, months and days
        /// there.
        /// </summary>
        public static double DateDiff(DateTime fromDate, DateTime toDate, int what)
        {
            switch (what)
            {
                case 1:
                case 2:
                case 3:
                    return DateTimeDiff(fromDate, toDate, what);
                default:
                    throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed: [1=Years,2=Months,3=Days]", what));
            }
        }

        public static double TimeDiff(DateTime fromTime, DateTime toTime, int what)
        {
            switch (what)
            {
                // Remaps to DateTimeDiff's codes: 1→4 hours, 2→5 minutes, 3→6 seconds.
                case 1: what = 4;
                    break;
                case 2: what = 5;
                    break;
                case 3: what = 6;
                    break;
                default:
                    throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed: [1=Hours, 2=Minutes, 3=Seconds]", what));
            }
            return DateTimeDiff(fromTime, toTime, what);
        }

        public static double DateTimeDiff(DateTime fromDt, DateTime toDt, int what)
        {
            switch (what)
            {
                // Years are averaged over leap years: 730.5 days / 365.25 = 2.0. The result is
                // negative when toDt is earlier than fromDt.
                case 1: return toDt.Subtract(fromDt).TotalDays / 365.25;
                // 30.4375 is 365.25 / 12, so 60.875 days gives 2.0 months; results are fractional,
                // not calendar months.
                case 2: return toDt.Subtract(fromDt).TotalDays / 30.4375;
                case 3: return toDt.Subtract(fromDt).TotalDays;
                case 4:
                case 5:
                case 6:
                    switch (what)
                    {
                        case 4: return toDt.Subtract(fromDt).TotalHours;
                        case 5: return toDt.Subtract(fromDt).TotalMinutes;
                        case 6: return toDt.Subtract(fromDt).TotalSeconds;
                        default:
                            throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed:[1=Years, 2=Months, 3=Days, 4=Hours, 5=Minutes, 6=Seconds]", what));
                    }
                default:
                    throw new ArgumentNullException(string.Format("could not find return part parameter : {0}. allowed: [1=Years, 2=Months, 3=Days, 4=Hours, 5=Minutes, 6=Seconds]", what));
            }
        }

        public static DateTime CurrentDatetime()
        {
            return DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Local);
        }

    }
}

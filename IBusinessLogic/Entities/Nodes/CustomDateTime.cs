/*
 * Holds a date and time as separate integer parts and formats one part at a time as zero-padded
 * text. The parameterless constructor reads the current date and an offset from the Date setting.
 * When that date is today, it moves the calendar day back by the offset. The DateTime constructor
 * copies every part directly.
 */
using System;
using BrateNix;

namespace IBusinessLogic.Entities.Nodes
{
    public class CustomDateTime
    {
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public int Second { get; private set; }
        public int Millisecond { get; private set; }

        public CustomDateTime()
        {
            DateTime dateTime = SettingProvider.Instance.GetSetting("Date").GetValue<DateTime>("Current");
            TimeSpan timeOffset = SettingProvider.Instance.GetSetting("Date").GetValue<TimeSpan>("Offset");
            TimeSpan time = dateTime.TimeOfDay;
            Hour = time.Hours;
            Minute = time.Minutes;
            // Millisecond is never set by this constructor, so it stays 0.
            Second = time.Seconds;

            // A stored date other than today is used as it is, with no offset applied.
            if (dateTime.Date != DateTime.Today)
            {
                Year = dateTime.Year;
                Month = dateTime.Month;
                Day = dateTime.Day;
                return;
            }

            // With an offset of 06:00 and today at 03:30, subtracting gives 21:30 on the previous
            // day, so the date parts become yesterday's.
            dateTime = dateTime.Subtract(timeOffset);
            Year     = dateTime.Year;
            Month    = dateTime.Month;
            Day      = dateTime.Day;

            // In that case the hour taken before subtracting is 3, and it becomes 27. At 08:00 the
            // day does not change and the hour stays 8.
            if (time < timeOffset)
            {
                Hour += 24;
            }
        }

        public CustomDateTime(DateTime dateTime)
        {
            Year        = dateTime.Year;
            Month       = dateTime.Month;
            Day         = dateTime.Day;
            Hour        = dateTime.Hour;
            Minute      = dateTime.Minute;
            Second      = dateTime.Second;
            Millisecond = dateTime.Millisecond;
        }

        public string ToString(string format = null)
        {
            switch (format)
            {
                case "yyyy": return Year.ToString("D4");
                case "yy"  : return (Year % 100).ToString("D2");
                case "MM"  : return Month.ToString("D2");
                case "dd"  : return Day.ToString("D2");
                case "hh"  : return Hour.ToString("D2");
                case "mm"  : return Minute.ToString("D2");
                case "ss"  : return Second.ToString("D2");
                // D2 only sets a minimum width, so milliseconds above 99 give three digits.
                case "ff"  : return Millisecond.ToString("D2");
                // Any other format, including null, gives year-month-day joined by hyphens.
                default    : return $"{Year:D4}-{Month:D2}-{Day:D2}";
            }
        }
    }
}

/*
 * Converts between DateTime values and Unix-style timestamp strings in seconds, milliseconds or
 * raw ticks, and reads a float from four bytes stored in reverse order. GetTimeStamp and
 * ConvertToTime take the same TimeStampType choice, so a value made with one type should be
 * converted back with that same type.
 */
using System;

namespace BL3675
{
    public static class Tools
    {
        public enum TimeStampType
        {
            T10 = 0,
            T13,
            T18
        }

        public static string GetTimeStamp(TimeStampType type)
        {
            return GetTimeStamp(type, DateTime.Now);
        }

        public static string GetTimeStamp(TimeStampType type, DateTime time)
        {
            string result = "";
            switch (type)
            {
                case TimeStampType.T10:
                    // The subtracted constant is the tick count of 1970-01-01, so this gives ticks
                    // since that epoch in UTC, cut down to whole seconds; integer division drops
                    // any fraction.
                    result = ((time.ToUniversalTime().Ticks - 621355968000000000) / TimeSpan.TicksPerSecond).ToString();
                    break;
                case TimeStampType.T13:
                    result = ((time.ToUniversalTime().Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond).ToString();
                    break;
                case TimeStampType.T18:
                    result = time.ToUniversalTime().Ticks.ToString();
                    break;
                // An enum value outside the three cases falls through here and yields an empty
                // string.
                default:
                    break;
            }
            return result;
        }


        public static string ConvertToTime(TimeStampType type, long timeStamp)
        {
            // The epoch is shifted into local time, so the formatted result is a local time, not
            // UTC.
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

            long lTime = 0;
            switch (type)
            {
                case TimeStampType.T10:
                    lTime = timeStamp * TimeSpan.TicksPerSecond;
                    break;
                case TimeStampType.T13:
                    lTime = timeStamp * TimeSpan.TicksPerMillisecond;
                    break;
                case TimeStampType.T18:
                    // T18 values count ticks from year 1, so the epoch offset is removed before
                    // adding to dt; by contrast a T13 value of 1500 becomes 15,000,000 ticks,
                    // which is 1.5 s after the epoch.
                    lTime = timeStamp - 621355968000000000;
                    break;
                default:
                    break;
            }

            TimeSpan toNow = new TimeSpan(lTime);
            return dt.Add(toNow).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static float byte2float(byte[] buff,int index=0)
        {
            // The four bytes at index..index+3 are copied in reverse order before BitConverter
            // reads them, so index+3 must lie inside buff.
            byte[] buf = new byte[4];
            buf[0] = buff[index + 3];
            buf[1] = buff[index + 2];
            buf[2] = buff[index + 1];
            buf[3] = buff[index];
            return BitConverter.ToSingle(buf, 0);
        }

    }
}

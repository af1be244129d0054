/*
 * Builds the byte frames the program sends to a device and formats thickness readings for display.
 * Each builder allocates a zero-filled array and writes the head byte, the protocol version, a
 * length byte at index 5 and a command code at index 6. Any payload follows, and the tail byte
 * ends the frame. Get and set requests for a setting share one command code and differ only in the
 * length byte. Static fields hold the current temperature and thickness units and the last LCD
 * readings, which the windows read.
 */
using System;
using System.Text;

namespace BL3675
{
    public static class CMD
    {
        private static byte Head = 0xd5;
        private static byte Tail = 0x0d;
        private static byte Version = 5;
        public static TempEnum TempUnit = TempEnum.C;
        public static ThicknessEnum ThickUnit = ThicknessEnum.um;
        /// <summary>
        /// Command codes placed at index 6; each name is used both for reading and for writing its
        /// setting.
        /// </summary>
        public enum CMDType : byte
        {
            GetTempUnit = 6,
            SetSamplingInterval = 62,
            SetSamplingTime = 150,
            SetAlarm = 132,
            SetDeviceTime = 82,
            SetAlarmType = 80,
        }
        
        /// <summary>
        /// Latest temperature, humidity and dew values; TempHumWindow reads LCDdew when its dialog
        /// is confirmed.
        /// </summary>
        public static float LCDTemp = 0;
        public static float LCDHum = 0;
        public static float LCDdew = 0;

        /// <summary>
        /// cmd[5] counts the bytes from index 6 up to the tail, so a request with only a command
        /// code has length 1 and a frame of 1 + 7 = 8 bytes; indexes 2 to 4 stay zero.
        /// </summary>
        public static byte[] GetTempUnit()
        {
            byte[] cmd = new byte[8];           
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 1;
            cmd[6] = (byte)CMDType.GetTempUnit;
            cmd[7] = Tail;
            return cmd;
        }

        public static byte[] SetTempUnit(byte unit)
        {
            byte[] cmd = new byte[10];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 3;
            // Uses the same code as GetTempUnit; the length 3 (code, a zero at index 7, and the
            // unit at index 8) marks it as a write.
            cmd[6] = (byte)CMDType.GetTempUnit;
            cmd[8] = unit;
            cmd[9] = Tail;
            return cmd;
        }

        public static byte[] SetSamplingInterval(float value)
        {
            // The float's four bytes are copied in reverse of the order float2byte returns, so on
            // a little-endian machine the most significant byte lands at index 7. Example: 1.0f
            // gives 3F 80 00 00 at indexes 7 to 10.
            byte[] v = float2byte(value);
            byte[] cmd = new byte[12];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 5;
            cmd[6] = (byte)CMDType.SetSamplingInterval;
            cmd[7] = v[3];
            cmd[8] = v[2];
            cmd[9] = v[1];
            cmd[10] = v[0];
            cmd[11] = Tail;
            return cmd;
        }

        public static byte[] SetSamplingTime(float value)
        {
            byte[] v = float2byte(value);
            byte[] cmd = new byte[12];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 5;
            cmd[6] = (byte)CMDType.SetSamplingTime;
            cmd[7] = v[3];
            cmd[8] = v[2];
            cmd[9] = v[1];
            cmd[10] = v[0];
            cmd[11] = Tail;
            return cmd;
        }

        public static byte[] GetAlarm()
        {
            byte[] cmd = new byte[8];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 1;
            cmd[6] = (byte)CMDType.SetAlarm;
            cmd[7] = Tail;
            return cmd;
        }

        public static byte[] SetAlarm(float upperLimit, float lowerLimit)
        {
            // Upper limit goes in indexes 7 to 10 and lower limit in 11 to 14, each reversed as in
            // SetSamplingInterval, giving length 9 and a 16-byte frame.
            byte[] uv = float2byte(upperLimit);
            byte[] dv = float2byte(lowerLimit);
            byte[] cmd = new byte[16];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 9;
            cmd[6] = (byte)CMDType.SetAlarm;
            cmd[7] = uv[3];
            cmd[8] = uv[2];
            cmd[9] = uv[1];
            cmd[10] = uv[0];
            cmd[11] = dv[3];
            cmd[12] = dv[2];
            cmd[13] = dv[1];
            cmd[14] = dv[0];
            cmd[15] = Tail;
            return cmd;
        }

        public static byte[] SetDeviceTime(int timeZone,int timeStamp)
        {
            byte[] stampv = BitConverter.GetBytes(timeStamp); 
            byte[] cmd = new byte[16];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 9;
            cmd[6] = (byte)CMDType.SetDeviceTime;
            // The cast keeps only the low 8 bits, so in the default unchecked context a zone of -5
            // is sent as 0xFB; indexes 7 to 9 stay zero.
            cmd[10] = (byte)timeZone;
            cmd[11] = stampv[3];
            cmd[12] = stampv[2];
            cmd[13] = stampv[1];
            cmd[14] = stampv[0];
            cmd[15] = Tail;
            return cmd;
        }

        public static byte[] GetAlarmType()
        {
            byte[] cmd = new byte[8];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 1;
            cmd[6] = (byte)CMDType.SetAlarmType;
            cmd[7] = Tail;
            return cmd;
        }

        public static byte[] SetAlarmType(byte value)
        {
            byte[] cmd = new byte[10];
            cmd[0] = Head;
            cmd[1] = Version;
            cmd[5] = 3;
            cmd[6] = (byte)CMDType.SetAlarmType;
            cmd[8] = value;
            cmd[9] = Tail;
            return cmd;
        }

        /// <summary>
        /// With Head at 0xd5 the reversing branch is not taken, so the result is in BitConverter's
        /// platform byte order and callers do their own reversal.
        /// </summary>
        public static byte[] float2byte(float value)
        {
            byte[] buf = new byte[4];
            if (Head == 5)
            {
                byte[] tmp = BitConverter.GetBytes(value);
                buf[0] = tmp[3];
                buf[1] = tmp[2];
                buf[2] = tmp[1];
                buf[3] = tmp[0];
            }
            else
            {
                buf = BitConverter.GetBytes(value);
            }
            return buf;
        }
        /// <summary>
        /// Returns "----" for raw values of 2000 or more. Otherwise it converts from micrometres to
        /// ThickUnit and rounds half away from zero, with the precision chosen by unit and size.
        /// Example in um: 45.25 gives "45.3" and 150.5 gives "151".
        /// </summary>
        public static string ValueVerification(float value)
        {
            float f = value;
            if (f >= 2000)
                return "----";
            f = UnitClass.umToX(f, ThickUnit);
            switch (ThickUnit)
            {
                case ThicknessEnum.um:
                    if (f < 100)
                    {
                        f = (float)Math.Round(f, 1, MidpointRounding.AwayFromZero);
                        return f.ToString("F1");
                    }
                    else
                    {
                        f = (float)Math.Round(f, 0, MidpointRounding.AwayFromZero);
                        return f.ToString("F0");
                    }
                case ThicknessEnum.mil:
                    if (f < 10)
                    {
                        f = (float)Math.Round(f, 2, MidpointRounding.AwayFromZero);
                        return f.ToString("F2");
                    }
                    else
                    {
                        f = (float)Math.Round(f, 1, MidpointRounding.AwayFromZero);
                        return f.ToString("F1");
                    }
                case ThicknessEnum.mm:
                    {
                        f = (float)Math.Round(f, 3, MidpointRounding.AwayFromZero);
                        return f.ToString("F3");
                    }
                case ThicknessEnum.inch:
                    {
                        f = (float)Math.Round(f, 4, MidpointRounding.AwayFromZero);
                        // Substring(1) drops the leading character, so 0.0123, formatted as
                        // "0.0123", is shown as ".0123".
                        return f.ToString("F4").Substring(1);
                    }
                default:
                    {
                        if (f < 1000)
                        {
                            f = (float)Math.Round(f, 1, MidpointRounding.AwayFromZero);
                            return f.ToString("F1");
                        }
                        else
                        {
                            f = f + 0.5f;
                            return f.ToString("F0");
                        }
                    }
            }


        }
    }
}

using System;
using System.IO;
using Xunit;

namespace BL3675.Tests
{
    public class LoggerConfigTests
    {
        [Fact]
        public void SetTimeFrameCarriesZoneAndTimestamp()
        {
            string stamp = Tools.GetTimeStamp(Tools.TimeStampType.T10, new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            Assert.Equal("1609459200", stamp);

            byte[] frame = CMD.SetDeviceTime(-5, Int32.Parse(stamp));

            Assert.Equal(new byte[] { 0xd5, 5, 0, 0, 0, 9, 82, 0, 0, 0, 0xfb, 0x5f, 0xee, 0x66, 0x00, 0x0d }, frame);
        }

        [Fact]
        public void LanguageIsSavedInConfigXml()
        {
            File.Delete(new xmlConfig().strFileName);

            new xmlConfig().WriteConfig("Language", "zh-CN");
            xmlConfig reread = new xmlConfig();

            Assert.Equal("zh-CN", reread.ReadConfig("Language"));
            Assert.Equal("", reread.ReadConfig("NoSuchKey"));
        }

        [Fact]
        public void TempUnitReplyIsParsedAfterJunk()
        {
            DataParse parser = new DataParse();
            object received = null;
            parser.dataCallBack += o => received = o;
            byte[] reply = { 0xd5, 5, 0, 0, 0, 3, 6, 0, 1, 0x0d };
            parser.byteBuff.AddRange(new byte[] { 0x00, 0x42 });
            parser.byteBuff.AddRange(reply);
            string temp = "0", unit = "";
            int alarmType = 0, alarmModeType = 0;

            Assert.True(parser.dataParse(ref temp, ref unit, ref alarmType, ref alarmModeType));
            Assert.Equal("F", unit);
            Assert.Equal(reply, received);
            Assert.Empty(parser.byteBuff);
        }

        [Fact]
        public void HalfFrameWaitsForTheRest()
        {
            DataParse parser = new DataParse();
            parser.byteBuff.AddRange(new byte[] { 0xd5, 5, 0, 0, 0, 3, 6 });
            string temp = "0", unit = "";
            int alarmType = 0, alarmModeType = 0;

            Assert.False(parser.dataParse(ref temp, ref unit, ref alarmType, ref alarmModeType));
            Assert.Equal(7, parser.byteBuff.Count);
        }

        [Fact]
        public void CalibrationConvertsBetweenCelsiusAndFahrenheit()
        {
            Assert.Equal(212.0, UnitClass.CToX(100, TempEnum.F), 3);
            Assert.Equal(100.0, UnitClass.FToX(212, TempEnum.C), 3);
            Assert.Equal(-40.0, UnitClass.CToX(-40, TempEnum.C), 3);
        }
    }
}

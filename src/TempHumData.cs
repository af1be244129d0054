/*
 * Carries one set of temperature, humidity and dew values as plain read-write properties.
 */
namespace BL3675
{
    public class TempHumData
    {
        public float Temp
        {
            get;
            set;
        }
        public float Hum
        {
            get;
            set;
        }
        public float Dew
        {
            get;
            set;
        }
    }
}

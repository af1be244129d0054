/*
 * Converts measurements from a base unit to a chosen display unit: thickness from micrometres, and
 * temperature between Celsius and Fahrenheit. Each method returns the input unchanged when the
 * target unit needs no conversion or is not one of its handled cases.
 */
namespace BL3675
{
    public static class UnitClass 
    {
        public static float umToX(float value,ThicknessEnum thicknessUnit)
        {
            float dResult = value;
            switch (thicknessUnit)
            {
                case ThicknessEnum.mil:
                    dResult = (float)(dResult / 25.4);
                    break;
                case ThicknessEnum.mm:
                    dResult = dResult / 1000;
                    break;
                case ThicknessEnum.inch:
                    dResult = (float)(dResult / 25.4 / 1000);
                    break;
                default:
                    break;
            }

            return dResult;
        }


        public static float CToX(float value, TempEnum tempUnit)
        {
            float dResult = value;
            switch (tempUnit)
            {
                case TempEnum.C:
                    break;
                // 100 C gives 100 * 1.8 + 32 = 212 F; the arithmetic runs in double and is then
                // narrowed to float.
                case TempEnum.F:
                    dResult = (float)(dResult * 1.8 + 32);
                    break;
                default:
                    break;
            }
            return dResult;
        }

        public static float FToX(float value, TempEnum tempUnit)
        {
            float dResult = value;
            switch (tempUnit)
            {
                // 212 F gives (212 - 32) / 1.8 = 100 C.
                case TempEnum.C:
                    dResult = (float)((dResult - 32) / 1.8);
                    break;
                case TempEnum.F:
                    break;
                default:
                    break;
            }
            return dResult;
        }
        
    }
}

/*
 * Unit enums for temperature and thickness, each numbered from zero.
 */
namespace BL3675
{
    public enum TempEnum
    {
        C = 0,
        F = 1,
    }

    public enum ThicknessEnum
    {
        um = 0,
        mil = 1,
        mm = 2,
        inch = 3,
    }
}

/*
 * Holds one reading: a Value that starts at zero, an IsFe flag and a GroupNum.
 */
namespace BL3675
{
    public class OneModeData
    {
        public OneModeData()
        { 
            this.Value=0;
        }
        public bool IsFe
        {
            set;
            get;
        }
        public int GroupNum
        {
            set;
            get;
        }
        public float Value
        {
            set;
            get;
        }
    }
}

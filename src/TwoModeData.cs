/*
 * Holds a group of readings in SS, created empty so callers can add to it without a null check;
 * DataCount is set separately and is not tied to SS.Count.
 */
using System.Collections.Generic;

namespace BL3675
{
    public class TwoModeData
    {
        public TwoModeData()
        {
            this.SS = new List<float>();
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
        public int DataCount
        {
            set;
            get;
        }
        public List<float> SS
        {
            set;
            get;
        }
    }
}

/*
 * Plain struct of a size field plus 16-bit vendor, product and version numbers.
 */
using System;

namespace BL3675
{
    public struct HIDD_ATTRIBUTES
    {
        public Int32 Size;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public UInt16 VersionNumber;
    }
}

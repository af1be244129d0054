/*
 * Pairs two strings; MainWindow matches its vid/pid text against Dependent.
 */
using System;

namespace BL3675
{
    public struct USBControllerDevice
    {
        public String Antecedent;
        public String Dependent;
    }
}

using System;
using System.Collections.Generic;
using System.Management;

namespace BL3675
{
    /// <summary>
    /// Watches WMI for USB devices being plugged in and pulled out.
    /// </summary>
    public class USBMonitor
    {
        private ManagementEventWatcher insertWatcher = null;
        private ManagementEventWatcher removeWatcher = null;

        /// <summary>
        /// Starts one watcher for Win32_USBControllerDevice creation and one for deletion, each
        /// polled every <paramref name="within"/>.
        /// </summary>
        public void AddUSBEventWatcher(EventArrivedEventHandler insert, EventArrivedEventHandler remove, TimeSpan within)
        {
            ManagementScope scope = new ManagementScope("root\\CIMV2");
            scope.Options.EnablePrivileges = true;

            insertWatcher = new ManagementEventWatcher(scope,
                new WqlEventQuery("__InstanceCreationEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'"));
            insertWatcher.EventArrived += insert;
            insertWatcher.Start();

            removeWatcher = new ManagementEventWatcher(scope,
                new WqlEventQuery("__InstanceDeletionEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'"));
            removeWatcher.EventArrived += remove;
            removeWatcher.Start();
        }

        /// <summary>
        /// The controller (Antecedent) and device (Dependent) paths of the event's
        /// Win32_USBControllerDevice.
        /// </summary>
        public static List<USBControllerDevice> WhoUSBControllerDevice(EventArrivedEventArgs e)
        {
            ManagementBaseObject instance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
            USBControllerDevice device = new USBControllerDevice();
            device.Antecedent = (string)instance["Antecedent"];
            device.Dependent = (string)instance["Dependent"];
            return new List<USBControllerDevice> { device };
        }
    }
}

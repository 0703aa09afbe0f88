/*
 * Watches WMI for USB controller device instances being created or deleted and forwards each event
 * to a caller-supplied handler. Both watchers are static, so every DetectUSB instance shares them:
 * a later registration on any instance replaces the earlier watcher, and Close on any instance
 * stops both. WMI is polled once a second for changes.
 */
using System;
using System.Management;

namespace CmdToolSet.ToolSet.Basic
{
    public class DetectUSB
    {
        private static ManagementEventWatcher _removeWatcher;
        private static ManagementEventWatcher _insertWatcher;

        public void Close()
        {
            _removeWatcher?.Stop();
            _insertWatcher?.Stop();
        }

        /// <summary>
        /// Each call stops the static remove watcher and replaces it.
        /// </summary>
        public void AddRemoveUSBHandler(EventArrivedEventHandler usbRemovedHandler)
        {

            // Connects to the root\CIMV2 namespace with privileges enabled before the query is
            // built.
            ManagementScope managementScope = new ManagementScope(@"root\CIMV2")
            {
                Options = { EnablePrivileges = true }
            };
            try
            {
                WqlEventQuery removeQuery = new WqlEventQuery
                {
                    EventClassName = "__InstanceDeletionEvent",
                    WithinInterval = new TimeSpan(0, 0, 1),
                    Condition = "TargetInstance ISA 'Win32_USBControllerdevice'"
                };
                _removeWatcher?.Stop();
                _removeWatcher = new ManagementEventWatcher(managementScope, removeQuery);
                _removeWatcher.EventArrived += usbRemovedHandler;
                _removeWatcher.Start();
            }
            catch (Exception)
            {
                // Errors from building or starting the watcher are swallowed; the caller gets no
                // signal, and the watcher is only stopped.
                _removeWatcher?.Stop();
            }
        }

        public void AddInsetUSBHandler(EventArrivedEventHandler usbInsertHandler)
        {
            ManagementScope managementScope = new ManagementScope(@"root\CIMV2")
            {
                Options = { EnablePrivileges = true }
            };
            try
            {
                WqlEventQuery insertQuery = new WqlEventQuery
                {
                    EventClassName = "__InstanceCreationEvent",
                    WithinInterval = new TimeSpan(0, 0, 1),
                    Condition = "TargetInstance ISA 'Win32_USBControllerdevice'"
                };

                // Stops the previous insert watcher first so its handler stops firing once the new
                // watcher replaces it.
                _insertWatcher?.Stop();
                _insertWatcher = new ManagementEventWatcher(managementScope, insertQuery);
                _insertWatcher.EventArrived += usbInsertHandler;
                _insertWatcher.Start();
            }
            catch (Exception)
            {
                _insertWatcher?.Stop();
            }
        }
    }
}

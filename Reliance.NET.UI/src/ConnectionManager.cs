/*
 * Creates ReliancePrinter instances and, if the constructor throws, logs the error and returns
 * null. Also defines event arguments carrying a USB device's PID, VID and state.
 */
using NLog;
using ZenvoVo.Core.Hardware;
using ZenvoVo.Reliance;
using System;
using Logger = NLog.Logger;

namespace Reliance.NET.UI
{
    internal struct ConnectionManager
    {
        public ReliancePrinter GetPrinter()
        {
            try
            {
                var connector = new ReliancePrinter();
                return connector;
            }

            catch (Exception e)
            {
                Log.Error(e, "Failed to create Reliance Printer connection. VC C++ 2015 may be missing.");
                // Callers must check for null, because every exception from the constructor ends
                // here.
                return null;
            }
        }

        public bool EventsEnabled { get; set; }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }

    internal class UsbNotifyEventArgs : EventArgs
    {
        public int PID { get; set; }
        public int VID { get; set; }

        public USBState State { get; set; } 
    }
}

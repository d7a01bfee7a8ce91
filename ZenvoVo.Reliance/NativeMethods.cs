using System;
using System.Runtime.InteropServices;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// Windows calls. Only Windows delivers the device-change messages these ask for.
    /// </summary>
    public static class NativeMethods
    {
        private const int DbtDevtypDeviceinterface = 5;
        private const int DeviceNotifyWindowHandle = 0;

        /// <summary>
        /// The class of USB HID devices, which the printer is.
        /// </summary>
        private static readonly Guid HidInterfaceClass = new("4D1E55B2-F16F-11CF-88CB-001111000030");

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceInterface
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            public short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// Asks Windows to send the window WM_DEVICECHANGE messages when a USB HID device is
        /// plugged in or removed.
        /// </summary>
        public static IntPtr RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var filter = new DevBroadcastDeviceInterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                ClassGuid = HidInterfaceClass,
            };
            filter.Size = Marshal.SizeOf(filter);

            var buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, true);
                return RegisterDeviceNotification(windowHandle, buffer, DeviceNotifyWindowHandle);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}

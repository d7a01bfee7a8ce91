// Stand-in for the vendor's security module (ZenvoVo.Dongle): the access modes a hardware key can grant.
using System;

namespace ZenvoVo.Dongle
{
    /// <summary>
    /// Access modes as flags; Unknown (no flag) is what a user without a key has.
    /// </summary>
    [Flags]
    public enum ToolsModes
    {
        Unknown = 0,
        PRODUCTION = 1,
        SERVICE = 2,
        SUPPORT = 4,
        Factory = 8,
        ModeCalibrator = 16,
        ModeTechnician = 32,
        Sterilization = 64,
        Firmware = 128,
        Printer = 256,
    }
}

using System;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// The mode the printer runs in, as it reports it. Screens list the modes they support as
    /// flags; 0 stands for no mode known. UPDATER and Bootloader are one mode under two names.
    /// </summary>
    [Flags]
    public enum RelianceAppModes
    {
        SERVICE = 1,
        Flash = 2,
        Factory = 4,
        Tech = 8,
        EP = 16,
        UPDATER = Bootloader,
        Bootloader = 64,
        Nonfunctional = 128,
    }
}

namespace ZenvoVo.Reliance.Commands
{
    /// <summary>
    /// The printer's command bytes: the first byte of each command packet. Settings that the
    /// printer keeps are listed in <see cref="SettingCommand.All"/>.
    /// </summary>
    public static class RelianceCommands
    {
        // Identity and state
        public const byte Ping = 0x10;
        public const byte GetRevlev = 0x11;
        public const byte GetSerialNumber = 0x12;
        public const byte SetSerialNumber = 0x13;
        public const byte GetBootId = 0x14;
        public const byte GetUniqueId = 0x15;
        public const byte GetAppMode = 0x16;
        public const byte GetStatus = 0x17;
        public const byte GetPrinterType = 0x18;
        public const byte Reboot = 0x19;
        public const byte EnterBootloader = 0x1A;
        public const byte ReadLogs = 0x1B;
        public const byte EraseLogs = 0x1C;
        public const byte SaveConfig = 0x1D;
        public const byte SetRtc = 0x1E;
        public const byte GetPcbRevision = 0x1F;
        public const byte SetPcbRevision = 0x20;
    }
}

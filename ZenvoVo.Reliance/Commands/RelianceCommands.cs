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

        // Tickets
        public const byte PrintConfigurationTicket = 0x30;
        public const byte PrintBlankTicket = 0x31;
        public const byte PrintCalibrationTicket = 0x32;
        public const byte PrintInstalledFonts = 0x33;
        public const byte PrintData = 0x35;

        // Fonts
        public const byte GetFontModule = 0x40;
        public const byte GetInstalledCodepages = 0x41;
        public const byte CheckFontIntegrity = 0x42;
        public const byte ClearCodepages = 0x43;
        public const byte InstallCodepage = 0x44;

        // Firmware and font module images: start (target, size), blocks (offset, data, CRC),
        // finish (CRC of the whole image).
        public const byte FlashStart = 0x50;
        public const byte FlashBlock = 0x51;
        public const byte FlashFinish = 0x52;
        public const byte FlashTargetFirmware = 0x00;
        public const byte FlashTargetFontModule = 0x01;
        public const byte FlashTargetLogo = 0x02;

        // Logos: a logo is stored as an image of target FlashTargetLogo whose start also names its
        // slot, width and height; read back in pieces of (slot, offset, length).
        public const byte GetLogoBankSize = 0x70;
        public const byte GetLogoHeader = 0x71;
        public const byte EraseLogos = 0x72;
        public const byte ReadLogo = 0x73;
        public const byte PrintLogo = 0x74;

        // Calibration, memory and counters
        public const byte StartCalibration = 0x60;
        public const byte ReadCalibration = 0x61;
        public const byte ReadExtFlashInitFlag = 0x62;
        public const byte EraseExtFlash = 0x63;
        public const byte ReadLifetimeTelemetry = 0x64;
    }
}

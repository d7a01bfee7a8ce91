namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The print settings the printer keeps, by the number it knows each by.
    /// </summary>
    public enum PrintSetting : byte
    {
        Autocut = 1,
        AutocutTimeout = 2,
        CrLf = 3,
        Ejector = 4,
        LineFeed = 5,
        LockCpi = 6,
        NewTicketAction = 7,
        PaperSize = 8,
        PaperSlack = 9,
        PresentLength = 10,
        PrintDensity = 11,
        PrintQuality = 12,
        PullTabMode = 13,
        Retract = 14,
        StartupTicket = 15,
        TimeoutAction = 16,
        TimeoutLength = 17,
        TruncatedPrint = 18,
        UsbCdc = 19,
        UsbUnique = 20,
    }

    /// <summary>
    /// Whether the feed after an autocut is measured from the cut or from the ticket start.
    /// </summary>
    public enum RelianceEjectorMode
    {
        Absolute = 0,
        Relative = 1,
    }

    /// <summary>
    /// What the printer does with a presented ticket when a new one starts.
    /// </summary>
    public enum NewTicketAction
    {
        NoAction = 0,
        Eject = 1,
        Retract = 2,
    }

    /// <summary>
    /// What the printer does with a presented ticket nobody takes in time.
    /// </summary>
    public enum TicketTimeoutAction
    {
        NoAction = 0,
        Eject = 1,
        Retract = 2,
    }

    public enum ReliancePrintQuality
    {
        HighSpeed = 0,
        Normal = 1,
        HighQuality = 2,
    }

    public enum PaperSizes
    {
        Size58mm = 0,
        Size60mm = 1,
        Size80mm = 2,
        Size82mm = 3,
    }

    /// <summary>
    /// How ESC/POS scales glyphs: IDEAL smooths them, PURE repeats dots.
    /// </summary>
    public enum RelianceScalarMode
    {
        PURE = 0,
        IDEAL = 1,
    }
}

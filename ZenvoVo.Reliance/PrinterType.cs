namespace ZenvoVo.Reliance
{
    /// <summary>
    /// The printer family, as the printer reports it.
    /// </summary>
    public enum PrinterType : byte
    {
        Unknown = 0,
        ThermalOne = 1,
        ThermalTwo = 2,
    }
}

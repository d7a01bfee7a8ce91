namespace ZenvoVo.Reliance
{
    /// <summary>
    /// Printer models as the firmware update service knows them.
    /// </summary>
    public enum RelianceModels
    {
        Base,
    }
}

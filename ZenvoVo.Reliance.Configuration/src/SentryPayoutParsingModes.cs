namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// How the Sentry module finds the payout on a ticket. Unused is what an unpaired printer
    /// reports.
    /// </summary>
    public enum SentryPayoutParsingModes : byte
    {
        Unused = 0,
        Disabled = 1,
        Standard = 2,
        Skip = 3,
        ExactMatch = 4,
        SkipWildCard = 5,
        Stito = 6,
    }
}

using System.Collections.Generic;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// Which features each firmware revision has. It needs Revlev, so it lives in this assembly
    /// rather than beside the other configuration types, which Revlev's assembly builds on.
    /// </summary>
    public static class VersionMap
    {
        private static readonly Revlev Sentry = new(1, 27, 0);
        private static readonly Revlev Sentry2 = new(1, 40, 0);
        private static readonly Revlev SentryTimestamp = new(1, 45, 0);
        private static readonly Revlev RetractOnNewTicket = new(1, 20, 0);

        public static bool GetSupportsSentry(Revlev revlev) => revlev >= Sentry;

        public static bool GetSupportsSentry2(Revlev revlev) => revlev >= Sentry2;

        public static bool GetSupportsSentryTimestamp(Revlev revlev) => revlev >= SentryTimestamp;

        public static IEnumerable<NewTicketAction> GetSupportedNewTicketActions(Revlev revlev)
        {
            var actions = new List<NewTicketAction> { NewTicketAction.NoAction, NewTicketAction.Eject };
            if (revlev >= RetractOnNewTicket)
                actions.Add(NewTicketAction.Retract);

            return actions;
        }
    }
}

/*
 * Result codes for an action: success, failure, or an undetermined outcome.
 */
namespace Reliance.NET.UI
{
    internal enum ActionReturnCodes
    {
        Okay = 0,
        Failed = 1,
        Unknown = 2,
    }
}

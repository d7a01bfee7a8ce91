/*
 * Enumerations for USB attach or removal state and for the result of an action.
 */
namespace Reliance.NET.UI
{
    internal enum USBState
    {
        Atached, Removed
    }
}

namespace Reliance.NET.UI.Views
{
    internal enum ActionStatus
    {
        Okay, Unknown, Failed
    }

    public enum AbstractActionResult
    {
        Success,
        Failure,
        NoAction
    }
}

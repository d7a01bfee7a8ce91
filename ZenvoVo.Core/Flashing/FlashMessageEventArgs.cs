/*
 * Event data carrying one finished message text from a progress report.
 */
using System;

namespace ZenvoVo.Core.Flashing
{
    public class FlashMessageEventArgs : EventArgs
    {
        public FlashMessageEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}

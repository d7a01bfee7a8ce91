/*
 * Event data carrying one reported progress value (0 to 100) to event subscribers.
 */
using System;

namespace ZenvoVo.Core.Flashing
{
    public class FlashProgressEventArgs : EventArgs
    {
        public FlashProgressEventArgs(double progress)
        {
            Progress = progress;
        }

        public double Progress { get; }
    }
}

/*
 * Turns progress-monitor reports into events for a user interface or any other subscriber,
 * formatting each message before it is raised.
 */
using System;

namespace ZenvoVo.Core.Flashing
{
    /// <summary>
    /// A progress monitor that raises an event for each report.
    /// </summary>
    public class ProgressMonitor : IProgressMonitor
    {
        public event EventHandler<FlashProgressEventArgs> OnFlashProgressUpdated;

        public event EventHandler<FlashMessageEventArgs> OnFlashMessage;

        public void ReportFailure(string format, params object[] args)
        {
            // Failures and messages share one event, so subscribers cannot tell them apart. With
            // no subscriber, the ?. skips the whole call, so string.Format never runs.
            OnFlashMessage?.Invoke(this, new FlashMessageEventArgs(string.Format(format, args)));
        }

        public void ReportMessage(string format, params object[] args)
        {
            OnFlashMessage?.Invoke(this, new FlashMessageEventArgs(string.Format(format, args)));
        }

        public void ReportProgress(double progress)
        {
            OnFlashProgressUpdated?.Invoke(this, new FlashProgressEventArgs(progress));
        }
    }
}

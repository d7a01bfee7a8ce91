namespace ZenvoVo.Core.Flashing
{
    /// <summary>
    /// A progress monitor for callers that show no progress: every report is dropped.
    /// </summary>
    public class DevNullMonitor : IProgressMonitor
    {
        public void ReportFailure(string format, params object[] args)
        {
        }

        public void ReportMessage(string format, params object[] args)
        {
        }

        public void ReportProgress(double progress)
        {
        }
    }
}

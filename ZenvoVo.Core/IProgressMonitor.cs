namespace ZenvoVo.Core
{
    /// <summary>
    /// Receives the progress (0 to 100) and the messages of a long printer operation.
    /// </summary>
    public interface IProgressMonitor
    {
        void ReportFailure(string format, params object[] args);

        void ReportMessage(string format, params object[] args);

        void ReportProgress(double progress);
    }
}

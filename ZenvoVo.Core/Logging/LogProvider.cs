/*
 * Builds ILog instances that wrap NLog loggers. Each logger is named after a type's full name,
 * which comes either from a type argument or from the calling method.
 */
using System.Diagnostics;
using NLog;

namespace ZenvoVo.Core.Logging
{
    /// <summary>
    /// Hands the library's log calls on to NLog, which the program configures.
    /// </summary>
    public static class LogProvider
    {
        public static ILog For<T>()
        {
            return new NLogLog(LogManager.GetLogger(typeof(T).FullName));
        }

        public static ILog GetCurrentClassLogger()
        {
            // Frame 1 is the method that called GetCurrentClassLogger. When it has no declaring
            // type, the logger is named LogProvider.
            var caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new NLogLog(LogManager.GetLogger(caller?.FullName ?? nameof(LogProvider)));
        }

        private class NLogLog : ILog
        {
            private readonly Logger _logger;

            public NLogLog(Logger logger)
            {
                _logger = logger;
            }

            public void Error(string msg) => _logger.Error(msg);

            /// <summary>
            /// The format arguments are passed on to NLog, which formats the message itself.
            /// </summary>
            public void ErrorFormat(string fmt, params object[] args) => _logger.Error(fmt, args);

            public void InfoFormat(string fmt, params object[] args) => _logger.Info(fmt, args);

            public void FatalFormat(string fmt, params object[] args) => _logger.Fatal(fmt, args);
        }
    }
}

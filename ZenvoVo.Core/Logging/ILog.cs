/*
 * The library's logging calls: an error text, and formatted error, info and fatal messages.
 */
namespace ZenvoVo.Core.Logging
{
    public interface ILog
    {
        void Error(string msg);

        void ErrorFormat(string fmt, params object[] args);

        void InfoFormat(string fmt, params object[] args);

        void FatalFormat(string fmt, params object[] args);
    }
}

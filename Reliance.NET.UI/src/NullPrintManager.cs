/*
 * A do-nothing IPrintManager: Printer always reads null and ignores writes, and both methods
 * return at once.
 */
using ZenvoVo.Reliance;

namespace Reliance.NET.UI
{
    public sealed class NullPrintManager : IPrintManager
    {
        public ReliancePrinter Printer { get => null; set { } }

        public bool IsBusy { get; set; }

        public void SetEventsEnabled(bool enabled)
        {
        }

        public void Enumerate()
        {
        }
    }
}

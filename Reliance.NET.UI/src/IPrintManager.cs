/*
 * Contract for holding a printer, toggling its events and tracking busy state.
 */
using ZenvoVo.Imaging;
using ZenvoVo.Reliance;

namespace Reliance.NET.UI {
	public interface IPrintManager {
		ReliancePrinter Printer { get; set; }

		void SetEventsEnabled(bool enabled);

		bool IsBusy { get; set; }
	}
}

using ZenvoVo.Reliance;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Reliance.NET.UI {
	public interface IPrintSettingItem {
		/// <summary>
		/// The help text. You can use these as descriptions to help the user (tool tip text).
		/// </summary>
		string About { get; set; }

		/// <summary>
		/// The name of the setting.
		/// </summary>
		string LabelText { get; set; }

		/// <summary>
		/// Get the current value of the setting.
		/// </summary>
		string CurrentValue { get; }

		/// <summary>
		/// Extra search terms for finding this setting, besides its label.
		/// </summary>
		IList<string> Keywords { get; set; }

		/// <summary>
		/// Exclude items that aren't supported by a printer's revision level
		/// </summary>
		Revlev MinRevision { get; set; }
	}

}

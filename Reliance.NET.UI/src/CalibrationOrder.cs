/*
 * Calibration steps in numbered order, each with display text that data-contract serialization
 * writes instead of the member name.
 */
using System.Runtime.Serialization;

namespace Reliance.NET.UI {
	public enum CalibrationOrder {
		[EnumMember(Value = "Begin")] Begin = 0,
		[EnumMember(Value = "Init Memory")] InitExtMemory = 1,
		[EnumMember(Value = "Serialize")] Serialize = 2,
		[EnumMember(Value = "Security")] ProgramSecurity = 3,
		[EnumMember(Value = "Update Firmware")] UpdateFW = 4,
		[EnumMember(Value = "Calibrate")] Calibrate = 5,
		[EnumMember(Value = "Calibration Complete")] CalibrateDone = 6,
		[EnumMember(Value = "Logos")] LogoProgram = 7,
		/// <summary>
		/// End has no explicit value, so it takes 8, one past LogoProgram.
		/// </summary>
		[EnumMember(Value = "End")] End,
	}
}

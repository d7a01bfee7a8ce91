/*
 * Windows services, each tagged through EnumMember with its system service name.
 */
using System.Runtime.Serialization;

namespace Reliance.NET.UI {
	public enum Services {
		[EnumMember(Value = "wuauserv")] WindowsUpdate,
	}
}

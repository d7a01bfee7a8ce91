/*
 * Connection status; Disconnected is 0, so it is the default value.
 */
namespace Reliance.NET.UI {
	public enum ConnectionStates {
		Disconnected,
		Connected,
	}
}

/*
 * Command codes 128 to 130, within the 128–255 range Windows allows for custom service commands.
 */
namespace Reliance.NET.UI {
	public enum ServiceCommands {
		StopWorker = 128,
		RestartWorker = 129,
		CheckWorker = 130,
	}
}

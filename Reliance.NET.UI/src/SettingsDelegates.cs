/*
 * Delegate types for reading and writing printer settings asynchronously. Getters take only the
 * printer, and setters take the printer and the new value and return a bool task.
 */
using ZenvoVo.Reliance;
using System.Threading.Tasks;

namespace Reliance.NET.UI
{
    public static class SettingsDelegates
    {
        public delegate Task<bool> GetBool(ReliancePrinter printer);

        public delegate Task<int> GetInt(ReliancePrinter printer);

        public delegate Task<bool> SetInt(ReliancePrinter printer, int val);

        public delegate Task<bool> SetBool(ReliancePrinter printer, bool val);

        /// <summary>
        /// The enum pair is generic, so each enum setting gets its own typed getter and setter.
        /// </summary>
        public delegate Task<bool> SetEnum<T>(ReliancePrinter printer, T val);

        public delegate Task<T> GetEnum<T>(ReliancePrinter printer);
    }
}

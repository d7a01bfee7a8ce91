// Stand-in for the vendor's security module (ZenvoVo.Dongle): the hardware key and its native library
// cannot be had, so no key is ever found and no elevated mode is ever granted.
using System.Threading.Tasks;

namespace ZenvoVo.Dongle
{
    public static class Authorizer
    {
        /// <summary>
        /// Reports the access of the attached key: the tools level when <paramref name="b"/> is true,
        /// the telemetry level when false. No key can be present here, so both are the level of a
        /// customer without a key, which holds no mode at all. Nothing (setting, argument,
        /// environment, start option) can raise it.
        /// </summary>
        public static Task<ToolsModes> GetAccessLevel(bool b = true)
        {
            return Task.FromResult(ToolsModes.Unknown);
        }
    }

    public static class DongleUpgrade
    {
        /// <summary>
        /// Upgrading rewrites the attached key; with no key present there is nothing to upgrade.
        /// </summary>
        public static bool TryUpgrade()
        {
            return false;
        }
    }
}

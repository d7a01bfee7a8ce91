using System.IO;
using System.Text.RegularExpressions;

namespace ZenvoVo.Core
{
    public static class FirmwareNameParser
    {
        private static readonly Regex RevlevPattern = new(@"\d+\.\d+\.\d+");

        /// <summary>
        /// Gets the firmware revision ("1.28.172") that a firmware file's name holds, or an empty
        /// string when it holds none.
        /// </summary>
        public static string ExtractRevlevFromFileName(string fileName)
        {
            var match = RevlevPattern.Match(Path.GetFileName(fileName ?? string.Empty));
            return match.Success ? match.Value : string.Empty;
        }
    }
}

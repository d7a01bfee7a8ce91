using System.Text.RegularExpressions;

namespace ZenvoVo.Core.Utilities
{
    public static class StandardRegex
    {
        private static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValidEmail(string s)
        {
            return s != null && Email.IsMatch(s);
        }
    }
}

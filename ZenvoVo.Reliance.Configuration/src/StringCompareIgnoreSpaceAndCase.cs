using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// Compares strings without regard to case or white space, so "Paper Size" equals "papersize".
    /// </summary>
    public class StringCompareIgnoreSpaceAndCase : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(Strip(x), Strip(y), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Strip(obj) ?? string.Empty);
        }

        private static string Strip(string s)
        {
            return s == null ? null : new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }
}

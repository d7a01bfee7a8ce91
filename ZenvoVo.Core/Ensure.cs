/*
 * Throws ArgumentNullException carrying the given name when a checked value is null.
 */
using System;

namespace ZenvoVo.Core
{
    public static class Ensure
    {
        public static void IsNotNull(string name, object value)
        {
            if (value is null)
                throw new ArgumentNullException(name);
        }
    }
}

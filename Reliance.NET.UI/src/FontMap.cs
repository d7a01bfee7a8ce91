using ZenvoVo.Reliance.Font;

namespace Reliance.NET.UI
{
    /// <summary>
    /// Wraps one shared map. Unknown codepages give an empty string or null rather than throwing.
    /// </summary>
    internal static class FontMap
    {
        /// <summary>
        /// Gets the default font name
        /// </summary>
        /// <param name="codepage">The codepage to find the font for</param>
        /// <returns>A font name</returns>
        public static string GetFontName(int codepage)
        {
            return !FontDetailsMap.Has(codepage) ? string.Empty : FontDetailsMap[codepage].Name;
        }

        /// <summary>
        /// Gets the default comments for the font
        /// </summary>
        /// <param name="codepage">The codepage to find the font for</param>
        /// <returns>A font comment</returns>
        public static string GetFontComments(int codepage)
        {
            return !FontDetailsMap.Has(codepage) ? string.Empty : FontDetailsMap[codepage].Comments;
        }

        /// <summary>
        /// Gets the codepage based on the font name.
        /// </summary>
        /// <param name="name">Font name</param>
        /// <returns>The codepage for the font</returns>
        public static int GetFontCodepage(string name)
        {
            // Unlike the other lookups, this reads Id without first checking that the name exists.
            return FontDetailsMap.FindByName(name).Id;
        }

        /// <summary>
        /// Gets the font details object by id
        /// </summary>
        /// <param name="id">The font id</param>
        /// <returns>A font details object, else null</returns>
        internal static FontDetails GetById(ushort id)
        {
            return !FontDetailsMap.Has(id) ? null : FontDetailsMap[id];
        }

        static readonly MyFontDetailsMap FontDetailsMap = new MyFontDetailsMap();
    }

    /// <summary>
    /// Attaches proof image paths to the font details the base map already holds.
    /// </summary>
    internal class MyFontDetailsMap : FontDetailsMap
    {
        public MyFontDetailsMap()
        {
            // Keys are codepage ids and values are WPF pack URIs to resources built into the
            // application. 771 is given an empty path.
            var idPathMap = new System.Collections.Generic.Dictionary<int, string>
                           {
                               {32, "pack://application:,,,/Resources/cpSpace.bmp"},
                               {100, "pack://application:,,,/Resources/pti100.bmp"},
                               {101, "pack://application:,,,/Resources/pti101.bmp"},
                               {437, "pack://application:,,,/Resources/cp437.bmp"},
                               {600, "pack://application:,,,/Resources/cp600.bmp"},
                               { 771, "" },
                               { 808, "pack://application:,,,/Resources/cp808.bmp" },
                               { 1252, "pack://application:,,,/Resources/cp1252.bmp" },
                               { 1328, "pack://application:,,,/Resources/cp1328.bmp" },
                               { 850, "pack://application:,,,/Resources/cp850.bmp" },
                               { 863, "pack://application:,,,/Resources/cp863.bmp" },
                               { 4256, "pack://application:,,,/Resources/cp4256.bmp" },
                           };

            // Only ids the base map already contains receive a path. Keys here with no matching
            // font are silently skipped.
            foreach (var kvp in idPathMap)
            {
                var key = kvp.Key;
                var val = kvp.Value;

                if (FontDetails.TryGetValue(key, out FontDetails font))
                    font.ProofPath = val;
            }
        }
    }
}

/*
 * Exposes facts about the running assembly, each computed on first use and kept in a static field:
 * the assembly itself, its version, a title-cased name and a build time read from the file's PE
 * header. The name, the version strings and the build time all go through ExecutingAssembly, so
 * the assembly is fetched only once.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Reliance.NET.UI
{
    public class ApplicationInformation
    {
        #region Fields

        private static Assembly? executingAssembly;
        private static Version? executingAssemblyVersion;
        private static DateTime? compileDate;

        #endregion Fields

        public static Assembly ExecutingAssembly => executingAssembly ??= Assembly.GetExecutingAssembly();

        internal static string GetFriendlyName()
        {
            if (ExecutingAssembly.GetName().Name is string friendlyName)
            {
                // ToTitleCase upper-cases the first letter of each word, following the current
                // culture's rules.
                return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(friendlyName);
            }

            return string.Empty;
        }

        public static Version ExecutingAssemblyVersion => executingAssemblyVersion ??= ExecutingAssembly.GetName().Version!;

        public static DateTime CompileDate
        {
            get
            {
                compileDate ??= RetrieveLinkerTimestamp(ExecutingAssembly.Location);
                return compileDate.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Takes the 32-bit value at byte 60 as the PE header's offset, then reads seconds since
        /// 1970 at that offset plus 8; for example, an offset of 128 reads bytes 136 to 139.
        /// </summary>
        private static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            const int PeHeaderOffset = 60;
            const int LinkerTimestampOffset = 8;
            byte[] b = new byte[2048];
            FileStream? s = null;

            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // Only the first 2048 bytes are read, so the header offset must point inside them.
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            int offset = BitConverter.ToInt32(b, PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, offset + LinkerTimestampOffset);

            DateTime date = new(1970, 1, 1, 0, 0, 0);
            date = date.AddSeconds(secondsSince1970);
            // The whole local offset is added, so a +05:30 zone adds 5 hours 30 minutes.
            date = date.Add(TimeZone.CurrentTimeZone.GetUtcOffset(date));
            return date;
        }

        public static string GetApplicationVersion()
        {
            Version version = ExecutingAssemblyVersion;

            return string.Format(" {0}.{1}.{2}.{3}", version.Major, version.Minor,
                                version.Build, version.Revision);
        }

        public static string GetApplicationVersionShort()
        {
            Version version = ExecutingAssemblyVersion;

            return string.Format(" {0}.{1}", version.Major, version.Minor);
        }
    }
}

namespace ZenvoVo.Core
{
    public static class Format
    {
        /// <summary>
        /// How a string is turned into bytes for the printer.
        /// </summary>
        public enum ByteConversionTypes
        {
            /// <summary>
            /// ASCII characters followed by a terminating NUL, as a C string.
            /// </summary>
            CType,
        }
    }
}

namespace ZenvoVo.Reliance
{
    public static class Library
    {
        /// <summary>
        /// The version of this library.
        /// </summary>
        public static string Version => typeof(Library).Assembly.GetName().Version?.ToString() ?? string.Empty;
    }
}

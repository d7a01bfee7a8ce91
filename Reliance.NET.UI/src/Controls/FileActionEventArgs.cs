using System;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Carries the path of the file a loader control selected or acted on.
    /// </summary>
    public class FileActionEventArgs : EventArgs
    {
        public FileActionEventArgs(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; }
    }
}

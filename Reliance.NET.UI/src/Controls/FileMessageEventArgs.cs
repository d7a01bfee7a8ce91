using System;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// A message from a file loader control. Without args the format is taken as the message
    /// itself, so file names containing braces are not read as format items.
    /// </summary>
    public class FileMessageEventArgs : EventArgs
    {
        public FileMessageEventArgs(string format, params object[] args)
        {
            Message = args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public string Message { get; }
    }
}

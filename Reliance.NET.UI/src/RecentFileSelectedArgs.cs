/*
 * Event data carrying the path of a chosen recent file.
 */
using System;

namespace Reliance.NET.UI {
    public class RecentFileSelectedArgs : EventArgs {
        public String Path { get; private set; }

        public RecentFileSelectedArgs(String path) {
            Path = path;
        }
    }
}

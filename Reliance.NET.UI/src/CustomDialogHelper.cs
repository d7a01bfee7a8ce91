/*
 * Holds a parent MetroWindow and supplies MahApps dialog settings tied to one empty resource
 * dictionary.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;

namespace Reliance.NET.UI
{
    internal sealed class CustomDialogHelper
    {
        private ResourceDictionary _mUIResourceDict;

        public CustomDialogHelper(MetroWindow parent)
        {
            Parent = parent;
            _mUIResourceDict = new ResourceDictionary();
        }

        public MetroWindow Parent { get; private set; }
        /// <summary>
        /// Each read builds fresh settings, so changes made to one copy are not seen on the next
        /// read.
        /// </summary>
        public MetroDialogSettings Settings { get => new() { CustomResourceDictionary = _mUIResourceDict }; private set { } }
    }
}

// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindowManager: shows a ChildWindow over a window.
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowManager
    {
        public enum OverlayFillBehavior
        {
            WindowContent,
            FullWindow,
        }

        /// <summary>
        /// Shows <paramref name="dialog"/> over <paramref name="window"/>'s content (dimmed when the
        /// dialog is modal); the task completes when the dialog closes (Close, IsOpen = false, its close
        /// button, Escape when CloseByEscape, or AutoCloseInterval). A plain window keeps its title bar
        /// outside its content, so both fill behaviors cover the same area, the whole client area.
        /// </summary>
        public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog,
            OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
        {
            ArgumentNullException.ThrowIfNull(window);
            ArgumentNullException.ThrowIfNull(dialog);
            return window.Dispatcher.CheckAccess()
                ? dialog.ShowOver(window)
                : window.Dispatcher.InvokeAsync(() => dialog.ShowOver(window)).Task.Unwrap();
        }
    }
}

// Stand-in for MahApps.Metro's dialog coordinator: shows a dialog for a view model, over the window that
// shows that view model.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public interface IDialogCoordinator
    {
        Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null);

        Task HideMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        /// <summary>
        /// Shows <paramref name="dialog"/> over the window holding an element whose DataContext is
        /// <paramref name="context"/> (the main window when none does); completes once it is shown.
        /// </summary>
        public Task ShowMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            ArgumentNullException.ThrowIfNull(dialog);
            var app = Application.Current ?? throw new InvalidOperationException("No application to show the dialog in.");
            var window = app.Windows.OfType<Window>().FirstOrDefault(w => Shows(w, context)) ?? app.MainWindow;
            dialog.ShowOver(window, settings);
            return Task.CompletedTask;
        }

        public Task HideMetroDialogAsync(object context, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            ArgumentNullException.ThrowIfNull(dialog);
            if (!dialog.Hide()) throw new InvalidOperationException("The dialog is not shown.");
            return Task.CompletedTask;
        }

        private static bool Shows(DependencyObject node, object context)
        {
            if (node is FrameworkElement element && ReferenceEquals(element.DataContext, context)) return true;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                if (Shows(VisualTreeHelper.GetChild(node, i), context)) return true;
            }
            return false;
        }
    }
}

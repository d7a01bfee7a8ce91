// Stand-in for MahApps.Metro's ProgressDialogController: updates and closes a progress dialog; its
// members may be called from any thread.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class ProgressDialogController
    {
        private readonly CustomDialog _mDialog;
        private readonly TextBlock _mMessage;
        private readonly ProgressBar _mBar;
        private readonly Button _mCancel;

        internal ProgressDialogController(Window window, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            _mMessage = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 8) };
            _mBar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 10 };
            _mCancel = new Button
            {
                Content = settings.NegativeButtonText,
                MinWidth = 80,
                Margin = new Thickness(0, 16, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Visibility = isCancelable ? Visibility.Visible : Visibility.Collapsed
            };
            // Cancel only reports the wish; the handlers decide when to close.
            _mCancel.Click += (s, e) => Canceled?.Invoke(this, EventArgs.Empty);
            var panel = new StackPanel();
            panel.Children.Add(_mMessage);
            panel.Children.Add(_mBar);
            panel.Children.Add(_mCancel);
            _mDialog = new CustomDialog { Title = title, Content = panel };
            _mDialog.ShowOver(window, settings);
        }

        public event EventHandler Canceled;

        public bool IsOpen => _mDialog.IsShown;

        public void SetIndeterminate() => Run(() => _mBar.IsIndeterminate = true);

        /// <summary>
        /// Shows <paramref name="value"/> (0 to 1) on the bar, which stops being indeterminate.
        /// </summary>
        public void SetProgress(double value)
        {
            if (!(value >= 0 && value <= 1)) throw new ArgumentOutOfRangeException(nameof(value), value, "Progress runs from 0 to 1.");
            Run(() =>
            {
                _mBar.IsIndeterminate = false;
                _mBar.Value = value;
            });
        }

        public void SetTitle(string title) => Run(() => _mDialog.Title = title);

        public void SetMessage(string message) => Run(() => _mMessage.Text = message);

        public void SetCancelable(bool value) => Run(() => _mCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed);

        /// <summary>
        /// Takes the dialog away; closing it a second time throws InvalidOperationException.
        /// </summary>
        public Task CloseAsync()
        {
            return _mDialog.Dispatcher.InvokeAsync(() =>
            {
                if (!_mDialog.Hide()) throw new InvalidOperationException("The progress dialog is already closed.");
            }).Task;
        }

        private void Run(Action action) => _mDialog.Dispatcher.Invoke(action);
    }
}

// Stand-in for MahApps.Metro.SimpleChildWindow's ChildWindow: a titled panel shown over a window's content
// (see ChildWindowManager) until it is closed.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    [TemplatePart(Name = CloseButtonPart, Type = typeof(Button))]
    public class ChildWindow : ContentControl
    {
        private const string CloseButtonPart = "PART_CloseButton";

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(object), typeof(ChildWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register(
            nameof(IsModal), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty CloseByEscapeProperty = DependencyProperty.Register(
            nameof(CloseByEscape), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(ChildWindow),
            new PropertyMetadata(false, (d, e) => { if (!(bool)e.NewValue) ((ChildWindow)d).Finish(); }));

        public static readonly DependencyProperty AutoCloseIntervalProperty = DependencyProperty.Register(
            nameof(AutoCloseInterval), typeof(long), typeof(ChildWindow), new PropertyMetadata(0L));

        private Action _mHide;
        private TaskCompletionSource<object> _mClosed;
        private object _mCloseResult;
        private DispatcherTimer _mAutoClose;
        private Button _mCloseButton;

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
        }

        public ChildWindow()
        {
            // Keyboard focus starts in the content unless the content already took it; with nothing
            // to focus there the child window takes it, so Escape still reaches it.
            Loaded += (s, e) =>
            {
                if (!IsKeyboardFocusWithin && !MoveFocus(new TraversalRequest(FocusNavigationDirection.First))) Focus();
            };
        }

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public bool ShowCloseButton
        {
            get => (bool)GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        /// <summary>
        /// A modal child window dims the window's content and keeps clicks from it.
        /// </summary>
        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        public bool CloseByEscape
        {
            get => (bool)GetValue(CloseByEscapeProperty);
            set => SetValue(CloseByEscapeProperty, value);
        }

        /// <summary>
        /// True while shown; setting it false closes the child window.
        /// </summary>
        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Milliseconds after which a shown child window closes itself; 0 or less never.
        /// </summary>
        public long AutoCloseInterval
        {
            get => (long)GetValue(AutoCloseIntervalProperty);
            set => SetValue(AutoCloseIntervalProperty, value);
        }

        /// <summary>
        /// Closes the child window, from any thread; the task of ShowChildWindowAsync then completes
        /// with <paramref name="closeResult"/>. False when it was not open.
        /// </summary>
        public bool Close(object closeResult = null)
        {
            if (!Dispatcher.CheckAccess()) return Dispatcher.Invoke(() => Close(closeResult));
            if (_mHide == null) return false;
            _mCloseResult = closeResult;
            IsOpen = false;
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_mCloseButton != null) _mCloseButton.Click -= OnCloseClick;
            _mCloseButton = GetTemplateChild(CloseButtonPart) as Button;
            if (_mCloseButton != null) _mCloseButton.Click += OnCloseClick;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || e.Key != Key.Escape || !CloseByEscape) return;
            e.Handled = Close();
        }

        /// <summary>
        /// Shows the child window over <paramref name="window"/>'s content; the task completes when it
        /// closes.
        /// </summary>
        internal Task ShowOver(Window window)
        {
            if (_mHide != null) throw new InvalidOperationException("The child window is already shown.");
            _mHide = Overlay.Show(window, this, IsModal);
            _mClosed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (AutoCloseInterval > 0)
            {
                _mAutoClose = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromMilliseconds(AutoCloseInterval) };
                _mAutoClose.Tick += (s, e) => Close();
                _mAutoClose.Start();
            }
            IsOpen = true;
            return _mClosed.Task;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e) => Close();

        private void Finish()
        {
            if (_mHide == null) return;
            _mAutoClose?.Stop();
            _mAutoClose = null;
            _mHide();
            _mHide = null;
            var result = _mCloseResult;
            _mCloseResult = null;
            _mClosed.TrySetResult(result);
        }
    }
}

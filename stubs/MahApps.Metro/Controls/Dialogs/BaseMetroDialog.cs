// Stand-in for MahApps.Metro's dialog types: a dialog is a titled card shown over a window's content.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
        AffirmativeAndNegativeAndSingleAuxiliary,
    }

    public enum MessageDialogResult
    {
        Negative = 0,
        Affirmative = 1,
        FirstAuxiliary = 2,
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        public string FirstAuxiliaryButtonText { get; set; } = "Other";
        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Affirmative;

        /// <summary>
        /// Resources merged into the dialog, so its content can use them.
        /// </summary>
        public ResourceDictionary CustomResourceDictionary { get; set; }
    }

    public abstract class BaseMetroDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(BaseMetroDialog), new PropertyMetadata(string.Empty));

        private Action _mHide;

        static BaseMetroDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseMetroDialog), new FrameworkPropertyMetadata(typeof(BaseMetroDialog)));
        }

        protected BaseMetroDialog()
        {
            // Keyboard focus starts inside the dialog; later Loaded handlers may move it to a chosen button.
            Loaded += (s, e) => MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        internal bool IsShown => _mHide != null;

        /// <summary>
        /// Shows the dialog as a modal overlay on <paramref name="window"/>.
        /// </summary>
        internal void ShowOver(Window window, MetroDialogSettings settings)
        {
            if (IsShown) throw new InvalidOperationException("The dialog is already shown.");
            var resources = settings?.CustomResourceDictionary;
            if (resources != null && !Resources.MergedDictionaries.Contains(resources))
            {
                Resources.MergedDictionaries.Add(resources);
            }
            _mHide = Overlay.Show(window, this, true);
        }

        /// <summary>
        /// Takes the dialog away; false when it was not shown.
        /// </summary>
        internal bool Hide()
        {
            if (!IsShown) return false;
            _mHide();
            _mHide = null;
            return true;
        }
    }

    /// <summary>
    /// A dialog showing whatever Content it is given.
    /// </summary>
    public class CustomDialog : BaseMetroDialog
    {
    }
}

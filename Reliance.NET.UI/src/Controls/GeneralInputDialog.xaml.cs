/*
 * A child dialog that asks for one line of text, checks it with an optional ValidationRule on the
 * text box binding, and hands the accepted text to HandleActionClick before closing.
 * Validation.Error events keep a running count of errors. The action button is enabled only while
 * that count is zero, and both the button and the Enter key check the count again before acting.
 * Setting Rule swaps the rule into the binding and revalidates the current text at once.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MahApps.Metro.SimpleChildWindow;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Interaction logic for GeneralInputDialog.xaml
    /// </summary>
    public partial class GeneralInputDialog : ChildWindow, INotifyPropertyChanged
    {
        public delegate void ProcessInput(string input);

        /// <summary>
        /// Errors added minus errors removed; zero means the input currently passes the rule.
        /// </summary>
        private int _noOfErrorsOnScreen = 0;
        private ValidationRule _rule = null;
        private string _title = string.Empty;
        private string _content = string.Empty;
        private string _actionText = string.Empty;
        private string _tip = string.Empty;
        private string _input = string.Empty;

        public ProcessInput HandleActionClick { get; set; }

        public string WindowTitle
        {
            get => _title;
            set
            {
                _title = value;
                NotifyPropertyChanged(nameof(WindowTitle));
            }
        }
        public string LabelText
        {
            get => _content;
            set
            {
                _content = value;
                NotifyPropertyChanged(nameof(LabelText));
            }
        }
        public string ActionText
        {
            get => _actionText;
            set
            {
                _actionText = value;
                NotifyPropertyChanged(nameof(ActionText));
            }
        }
        public string Tip
        {
            get => _tip;
            set
            {
                _tip = value;
                NotifyPropertyChanged(nameof(Tip));
            }
        }
        public string InputBoxString
        {
            get => _input;
            set
            {
                _input = value;
                NotifyPropertyChanged(nameof(InputBoxString));
            }
        }
        /// <summary>
        /// Setting a rule also rewrites the binding and pushes the current text through it, so the
        /// button state reflects the new rule right away.
        /// </summary>
        public ValidationRule Rule
        {
            get => _rule;
            set
            {
                _rule = value;
                UpdateValidationRule(value);
            }
        }


        public GeneralInputDialog()
        {
            InitializeComponent();
            DataContext = this;
            UserInput.Focus();
        }

        /// <summary>
        /// Pushing the initial text to the source on load runs the validation rules once, so an
        /// invalid starting value disables the action button before the user types.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            var be = UserInput?.GetBindingExpression(TextBox.TextProperty);
            if (be == null)
                return;

            be.UpdateSource();
        }
        private void Validation_Error(object sender, ValidationErrorEventArgs e)
        {
            // Null args, or any action other than Added or Removed, throws instead of leaving the
            // count unchanged.
            switch (e?.Action ?? throw new Exception("Unexpected event args"))
            {
                case ValidationErrorEventAction.Added:
                    _noOfErrorsOnScreen++;
                    break;
                case ValidationErrorEventAction.Removed:
                    _noOfErrorsOnScreen--;
                    break;

                default:
                    throw new Exception("Unknown action");
            }

            // When the count goes from 0 to 1 the button turns off, and it turns back on only when
            // the count returns to 0.
            ActionButton.IsEnabled = 0 == _noOfErrorsOnScreen;
        }

        private void UpdateValidationRule(ValidationRule rule)
        {
            var binding =
                BindingOperations.GetBinding(UserInput, TextBox.TextProperty);

            if (binding != null)
            {
                // Clearing before adding leaves exactly one rule on the binding, replacing any
                // earlier rule.
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(rule);
            }

            // Writing the text back and updating the source makes the new rule judge the current
            // value immediately.
            UserInput.Text = InputBoxString;
            UserInput.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        private void btnAction_OnClick(object sender, RoutedEventArgs e)
        {
            if (_noOfErrorsOnScreen == 0)
            {
                HandleAction();
            }
        }

        private void UserInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter accepts the input under the same zero-error condition as the button; other
            // keys are ignored.
            if (e.Key == Key.Return)
            {
                if (_noOfErrorsOnScreen == 0)
                {
                    HandleAction();
                }
            }
        }

        /// <summary>
        /// The callback runs with the bound text before Close; when no callback is set, the dialog
        /// just closes.
        /// </summary>
        private void HandleAction()
        {
            HandleActionClick?.Invoke(InputBoxString);
            Close();
        }

        private void TextBoxMouseEvent(object sender, MouseEventArgs e)
        {
            SelectAllText(sender as TextBox);
        }
        private void TextBoxKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SelectAllText(sender as TextBox);
        }
        private void TextBoxMouseEnter(object sender, RoutedEventArgs e)
        {
            SelectAllText(sender as TextBox);
        }

        /// <summary>
        /// Called from the mouse, focus and mouse-enter handlers, so each of them selects the whole
        /// text and typing then replaces it.
        /// </summary>
        private static void SelectAllText(System.Windows.Controls.Primitives.TextBoxBase box)
        {
            box.SelectAll();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

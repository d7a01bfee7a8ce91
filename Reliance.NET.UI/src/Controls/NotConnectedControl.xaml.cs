using System;
using System.Windows;
using System.Windows.Controls;

namespace Reliance.NET.UI.Controls
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// Interaction logic for NotConnectedControl.xaml
    /// </summary>
    public partial class NotConnectedControl : UserControl
    {
        /// <summary>
        /// Create a new NotConnectedControl.
        /// </summary>
        public NotConnectedControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click event handler for the Try Again button.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Click;

        private void TryAgain_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the button's own event args, but with this control as sender, so listeners
            // see the notice rather than the button.
            Click?.Invoke(this, e);
        }
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}

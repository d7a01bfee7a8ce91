/*
 * A hamburger menu item with two added WPF dependency properties, an image and a UserControl, so
 * each menu entry can carry its icon and its page as bindable values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Reliance.NET.UI.Controls
{
    public class EditMenuItem : MahApps.Metro.Controls.HamburgerMenuItem
    {
        public BitmapImage ImageData
        {
            get { return (BitmapImage)GetValue(ImageDataProperty); }
            set { SetValue(ImageDataProperty, value); }
        }

        public UserControl Content
        {
            get { return (UserControl)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Registered with null metadata, so both properties default to null and have no change
        /// callbacks.
        /// </summary>
        public static readonly DependencyProperty ImageDataProperty = DependencyProperty.Register("ImageData", typeof(BitmapImage), typeof(EditMenuItem), null);
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UserControl), typeof(EditMenuItem), null);

        public EditMenuItem() : base()
        {
        }
    }
}

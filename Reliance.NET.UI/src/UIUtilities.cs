/*
 * WPF helpers: a lazy depth-first search of the visual tree by type, a tag lookup over a
 * ComboBox's items, and a conversion from a System.Drawing image to a frozen WPF BitmapImage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Reliance.NET.UI
{
    internal static class UIUtilities
    {
        /// <summary>
        /// Finds all children of a given type of an item in the visual tree. 
        /// </summary>
        /// <param name="depObj">A parent of the queried items.</param>
        /// <typeparam name="T">The type of the queried items.</typeparam>
        /// <returns>All descendant items that match the submitted type parameter.</returns>
        /// <remarks>https://stackoverflow.com/questions/974598/find-all-controls-in-wpf-window-by-type</remarks>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Each match is yielded before its own descendants, so results come in depth-first
                // pre-order. A null parent yields nothing.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static bool ContainsTagString(this ComboBox source, string match)
        {
            // SourceCollection is the bound ItemsSource when there is one, otherwise the items
            // added directly. The scan stops and returns false at the first entry that is not a
            // ComboBoxItem.
            foreach (object entry in source.Items.SourceCollection)
            {
                var item = entry as ComboBoxItem;
                if (item == null) 
                    return false;

                // The tag text is compared ordinally and is case-sensitive.
                if (item.Tag.ToString().Equals(match))
                    return true;
            }
            return false;
        }

        public static BitmapImage ToWpfBitmap(this System.Drawing.Image imageIn)
        {
            MemoryStream memoryStream = new MemoryStream();
            imageIn.Save(memoryStream, ImageFormat.Bmp);
            BitmapImage wpfBmp = new BitmapImage();
            wpfBmp.BeginInit();
            // Save leaves the stream at its end, so it is rewound before BitmapImage reads it.
            memoryStream.Seek(0, SeekOrigin.Begin);
            wpfBmp.StreamSource = memoryStream;
            wpfBmp.EndInit();
            wpfBmp.CacheOption = BitmapCacheOption.Default;
            // A frozen bitmap can be used from threads other than the one that created it.
            if (wpfBmp.CanFreeze)
            {
                wpfBmp.Freeze();
            }
            return wpfBmp;
        }
    }
}

// Stand-in support for MahApps.Metro dialogs and SimpleChildWindow: shows an element over a window's
// content, in the window's adorner layer, so the window's own content is never moved.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    internal static class Overlay
    {
        private static readonly Brush ModalBackdrop = CreateBackdrop();

        /// <summary>
        /// Shows <paramref name="dialog"/> over the whole of the window's content. A modal overlay
        /// dims the content and takes every click outside the dialog; otherwise clicks outside it
        /// reach the content. Returns the action that takes the overlay away again.
        /// </summary>
        internal static Action Show(Window window, FrameworkElement dialog, bool modal)
        {
            ArgumentNullException.ThrowIfNull(window);
            if (!(window.Content is UIElement content) || !(AdornerLayer.GetAdornerLayer(content) is AdornerLayer layer))
            {
                throw new InvalidOperationException("The window has no shown content to put a dialog over.");
            }
            var adorner = new OverlayAdorner(content, dialog, modal ? ModalBackdrop : null);
            layer.Add(adorner);
            return () =>
            {
                layer.Remove(adorner);
                adorner.Release();
            };
        }

        private static Brush CreateBackdrop()
        {
            var brush = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            brush.Freeze();
            return brush;
        }

        private sealed class OverlayAdorner : Adorner
        {
            private readonly Grid _mRoot;

            public OverlayAdorner(UIElement content, FrameworkElement dialog, Brush backdrop) : base(content)
            {
                // A null background lets clicks through wherever the dialog is not.
                _mRoot = new Grid { Background = backdrop };
                _mRoot.Children.Add(dialog);
                AddVisualChild(_mRoot);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _mRoot;

            protected override Size MeasureOverride(Size constraint)
            {
                _mRoot.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _mRoot.Arrange(new Rect(finalSize));
                return finalSize;
            }

            /// <summary>
            /// Frees the dialog so it can be shown again.
            /// </summary>
            public void Release() => _mRoot.Children.Clear();
        }
    }
}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// A Navigation Crumb control that displays its pages like tabs.
    /// </summary>
    public partial class NavigationCrumb : UserControl
    {
        /// <summary>
        /// Maps each page title to its tab so pages can be marked or selected by title; a repeated
        /// title keeps only the newest tab here.
        /// </summary>
        private Dictionary<string, CrumbTabItem> tabs;

        /// <summary>
        /// Creates a new Navigation Crumb.
        /// </summary>
        public NavigationCrumb()
        {
            InitializeComponent();
            // Must exist before AddPage, MarkComplete or SetActive run.
            tabs = new Dictionary<string, CrumbTabItem>();
            // The property is registered without a default value, so each crumb starts with the
            // shared opaque fill.
            CompletedFillColor = _defaultFill;
        }

        /// <summary>
        /// The fill color for the completed pages.
        /// </summary>
        public Brush CompletedFillColor
        {
            get { return (Brush)GetValue(CompletedFillColorProperty); }
            set { SetValue(CompletedFillColorProperty, value); NotifyPropertyChanged(nameof(CompletedFillColor)); }
        }

        /// <summary>
        /// Adds a page to the crumb to navigate to.
        /// </summary>
        /// <param name="title">The page title.</param>
        /// <param name="isLast">Is it the Last (and only) page.</param>
        public void AddPage(string title, bool isLast = false)
        {
            var tab = new CrumbTabItem();
            tab.Header = title;
            string style = null;
            // The first page always gets the left style, even when isLast is true; every later
            // page gets the middle style unless the caller passes isLast.
            if (tabs.Count == 0)
                style = "LeftTabItem";
            else if (isLast)
                style = "RightTabItem";
            else
                style = "BreadCrumbTabItem";
            // The style name must resolve as a resource, or FindResource throws.
            tab.Style = (Style)FindResource(style);
            tabContainer.Items.Add(tab);
            tabs[title] = tab;
        }

        /// <summary>
        /// clears the pages of the crumb control.
        /// </summary>
        public void Clear()
        {
            // Both collections are emptied together so no title points at a removed tab.
            tabContainer.Items.Clear();
            tabs.Clear();
        }

        /// <summary>
        /// Mark a title as complete.
        /// </summary>
        /// <param name="title">the title to mark complete</param>
        public void MarkComplete(string title)
        {
            // Unknown titles are ignored, as in UnMarkComplete and SetActive.
            if (tabs.TryGetValue(title, out var tab))
                tab.Visited = true;
        }

        /// <summary>
        /// UnMark a title as complete.
        /// </summary>
        /// <param name="title">the title to UnMark complete</param>
        internal void UnMarkComplete(string title)
        {
            if (tabs.TryGetValue(title, out var tab))
                tab.Visited = false;
        }

        /// <summary>
        /// Set a title as active.
        /// </summary>
        internal void SetActive(string title)
        {
            if (tabs.TryGetValue(title, out var tab))
                tabContainer.SelectedItem = tab;  
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));

        private static readonly Brush _defaultFill = new SolidColorBrush(Color.FromArgb(255, 134, 196, 64));

        /// <summary>
        /// The fill color used for the completed pages property.
        /// </summary>
        public static readonly DependencyProperty CompletedFillColorProperty =
            DependencyProperty.Register("CompletedFillColor",
                typeof(Brush),
                typeof(NavigationCrumb));
    }

    /// <summary>
    /// The custom tab item used for the Crumb control.
    /// </summary>
    public class CrumbTabItem : TabItem
    {
        public CrumbTabItem() : base() { }

        /// <summary>
        /// Flag indicating the Tab item is Completed.
        /// </summary>
        public bool Visited
        {
            // Registered without metadata, so a new tab starts unvisited (false).
            get { return (bool)GetValue(VisitedProperty); }
            set
            { SetValue(VisitedProperty, value); NotifyPropertyChanged(nameof(Visited)); }
        }

        /// <summary>
        /// Dependancy Property used to track Visited state.
        /// </summary>
        public static readonly DependencyProperty VisitedProperty =
            DependencyProperty.Register("Visited",
                typeof(bool),
                typeof(CrumbTabItem));

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }
}

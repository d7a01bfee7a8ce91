using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NLog;
using ZenvoVo.Core;
using Reliance.NET.UI.Properties;
using System.Collections.ObjectModel;
using System.IO;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Interaction logic for RecentFilesControl.xaml
    /// </summary>
    public partial class RecentFilesControl : UserControl, INotifyPropertyChanged
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Most files kept. With 7 stored, the 2 lowest revisions are dropped.
        /// </summary>
        private const int FileLimit = 5;

        #region Constructor
        /// <summary>
        /// Create a new RecentFilesControl.
        /// </summary>
        public RecentFilesControl()
        {
            InitializeComponent();

            // Created before DataContext is set, so the XAML binding to RecentFiles finds a
            // collection.
            RecentFiles = new ObservableCollection<RecentFile>();
            this.DataContext = this;
            var recentFiles = Settings.Default.RECENT_FW_FILES;
            // A missing setting gets an empty collection, because SortAndLimitRecentFiles clears
            // and refills it later.
            if (recentFiles == null)
                Settings.Default.RECENT_FW_FILES = new System.Collections.Specialized.StringCollection();
            else
            {
                foreach (var item in recentFiles)
                {
                    // Stored paths are loaded without the File.Exists check that AddRecentFile
                    // makes.
                    RecentFiles.Add(new RecentFile(item));
                }
                // check to see if we are over the limit.
                SortAndLimitRecentFiles();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Callback event when a recent file is selected.
        /// </summary>
        public event EventHandler<RecentFileSelectedArgs>
           OnRecentFileSelected;

        /// <summary>
        /// Raises the OnRecentFileSelected
        /// </summary>
        protected void RaiseOnRecentFileSelected(
           RecentFileSelectedArgs args) =>
           OnRecentFileSelected?.Invoke(this, args);
        #endregion

        #region Properties
        /// <summary>
        /// the list of recent files that are about 5 total.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RecentFile>
            RecentFiles { get; }

        #endregion

        #region Methods
        /// <summary>
        /// Adds a file to the recent files list.
        /// </summary>
        public void AddRecentFile(string path)
        {
            if (!File.Exists(path))
                return;
            var fileItem = new RecentFile(path);
            // Contains relies on Equals, which is CompareTo == 0. A file with the same revision as
            // a listed one is skipped even if it is in another folder. Without revisions, matching
            // file names count as duplicates.
            if (RecentFiles.Contains(fileItem))
                return;

            RecentFiles.Add(fileItem);
            SortAndLimitRecentFiles();
        }

        /// <summary>
        /// Sorts and limits the recent files.
        /// </summary>
        private void SortAndLimitRecentFiles()
        {
            var sortedList = new List<RecentFile>();
            sortedList.AddRange(RecentFiles);
            // Sorts ascending by CompareTo, so the highest revisions end up last.
            sortedList.Sort();
            if (sortedList.Count > FileLimit)
            {
                // Keeps the last FileLimit entries, which are the highest revisions. With 7
                // entries, Skip(2) keeps entries 3 through 7.
                sortedList = sortedList.Skip(sortedList.Count - FileLimit).Take(FileLimit).ToList();
            }
            RecentFiles.Clear();
            foreach (RecentFile item in sortedList)
            {
                RecentFiles.Add(item);
            }
            // Writes the trimmed order back to settings and saves on every call, including the
            // call from the constructor.
            Settings.Default.RECENT_FW_FILES.Clear();
            Settings.Default.RECENT_FW_FILES.AddRange(RecentFiles.Select(x => x.FullPath).ToArray());
            Settings.Default.Save();
        }
        #endregion

        #region Button Callbacks
        private void RecentFile_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
                return;
            // The template binds Tag to FullPath. A button with no tag raises nothing.
            var tag = button.Tag;
            if (tag == null)
                return;
            RecentFileSelectedArgs args = new RecentFileSelectedArgs(tag.ToString());
            RaiseOnRecentFileSelected(args);
        }

        private void ClearFiles_Click(object sender, RoutedEventArgs e)
        {
            ClearRecentFiles();
        }

        /// <summary>
        /// Clears the recent files list.
        /// </summary>
        public void ClearRecentFiles()
        {
            RecentFiles.Clear();
            SortAndLimitRecentFiles();
            NotifyPropertyChanged(nameof(RecentFiles));
        }

        /// <summary>
        /// Property changed event notification base class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify that the property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void
            NotifyPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this,
               new PropertyChangedEventArgs(propertyName));
        #endregion
    }

    /// <summary>
    /// Represents a file on the recent list.
    /// </summary>
    public class RecentFile : IComparable, INotifyPropertyChanged
    {
        #region Constructor
        /// <summary>
        /// Creates a new Recent File.
        /// </summary>
        /// <param name="path"></param>
        public RecentFile(string path)
        {
            // FileName is derived once from the path here; setting FullPath later does not update
            // it.
            FullPath = path;
            FileName = Path.GetFileName(path);
        }
        #endregion

        #region Properties
        private string _filename;
        /// <summary>
        /// The name of the file selected.
        /// </summary>
        public string FileName
        {
            get => _filename;
            set { _filename = value; NotifyPropertyChanged(nameof(FileName)); }
        }

        private string _fullPath;
        /// <summary>
        /// The full path of the file.
        /// </summary>
        public string FullPath
        {
            get => _fullPath;
            set { _fullPath = value; NotifyPropertyChanged(nameof(FullPath)); }
        }
        #endregion

        #region Interface Implementations

        /// <summary>
        /// Default implementation which sorts by Rev, or by name when neither has a Rev.
        /// </summary>
        /// <param name="obj">Object being compared.</param>
        /// <returns>Whether it is greater/less or equal/</returns>
        public int CompareTo(object obj)
        {
            // Any file sorts after null.
            if (obj == null)
                return 1;

            RecentFile file = obj as RecentFile;
            if (file == null)
                return -1;
            try
            {
                string revLev1 = FirmwareNameParser.ExtractRevlevFromFileName(FullPath);
                string revLev2 = FirmwareNameParser.ExtractRevlevFromFileName(file.FullPath);

                // If neither name carries a revision, the order falls back to an ordinal,
                // case-sensitive file-name compare. If only one does, the one without sorts first.
                if (string.IsNullOrEmpty(revLev1) && string.IsNullOrEmpty(revLev2))
                    return string.Compare(FileName, file.FileName, StringComparison.Ordinal);
                else if (string.IsNullOrEmpty(revLev1) || string.IsNullOrEmpty(revLev2))
                    return string.IsNullOrEmpty(revLev1) ? -1 : 1;

                var rev1 = ZenvoVo.Reliance.Revlev.From(revLev1);
                var rev2 = ZenvoVo.Reliance.Revlev.From(revLev2);
                return rev1.CompareTo(rev2);
            }
            catch (Exception)
            {
                // Any failure while reading or parsing a revision falls back to the file-name
                // compare instead of throwing out of the sort.
                return string.Compare(FileName, file.FileName, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Determines if two objects are equal by the base object.
        /// </summary>
        /// <param name="obj">The other object to compare to.</param>
        /// <returns></returns>
        public override bool Equals(object obj) => CompareTo(obj) == 0;

        /// <summary>
        /// Gets the has code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => FileName.GetHashCode() ^ FullPath.GetHashCode();

        /// <summary>
        /// Gets the file name as a string.
        /// </summary>
        /// <returns></returns>
        public override string ToString() => FileName;

        /// <summary>
        /// Property changed event notification base class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify that the property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void NotifyPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }
}

/*
 * A file-picking control that takes a path either from a file dropped on its text box or from an
 * open-file dialog, shows that path and enables an action button. Both routes first clear the
 * current selection and then end in SetSelectedPath, which stores the path, logs it and raises
 * OnFileBrowseCompleted. The action button later raises OnFileActionClicked with the stored path.
 * The control is its own DataContext, so its label, button and help-text properties reach the XAML
 * through PropertyChanged. FileFilter, LastUsedDirectory and FileTypeHint shape where the dialog
 * opens and what it lists.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Interaction logic for DropOrBrowserLoaderControl.xaml
    /// </summary>
    public partial class DropOrBrowserLoaderControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Log text for the host, raised when a drop starts and whenever a path is selected.
        /// </summary>
        public event EventHandler<FileMessageEventArgs> OnLoggedMessage;
        public event EventHandler<FileActionEventArgs> OnFileBrowseCompleted;
        public event EventHandler<FileActionEventArgs> OnFileActionClicked;
        public event EventHandler<FileActionEventArgs> OnFileDragDropped;

        /// <summary>
        /// Passed to the open-file dialog only when non-empty; otherwise the dialog keeps its
        /// default filter.
        /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// Set after each accepted browse to the chosen file's folder, and used as the dialog's
        /// start folder next time if that folder still exists.
        /// </summary>
        public string LastUsedDirectory
        {
            get => _lastUsedDirectory;
            set
            {
                _lastUsedDirectory = value;
                NotifyPropertyChanged(nameof(LastUsedDirectory));
            }
        }

        /// <summary>
        /// Chooses the dialog's start folder only when LastUsedDirectory is empty or no longer
        /// exists; hint values not handled in btn_browse_Click leave the choice to the dialog.
        /// </summary>
        public FileActionTypeHint FileTypeHint { get; set; }

        public string BrowseText
        {
            get => _browseText;
            set
            {
                _browseText = value;
                NotifyPropertyChanged(nameof(BrowseText));
            }
        }

        public string HelpLabel_FirstLine
        {
            get => _helpLabel_line1;
            set
            {
                _helpLabel_line1 = value;
                NotifyPropertyChanged(nameof(HelpLabel_FirstLine));
            }
        }

        public string HelpLabel_SecondLine
        {
            get => _helpLabel_line2;
            set
            {
                _helpLabel_line2 = value;
                NotifyPropertyChanged(nameof(HelpLabel_SecondLine));
            }
        }

        public string HelpLabel_ThirdLine
        {
            get => _helpLabel_line3;
            set
            {
                _helpLabel_line3 = value;
                NotifyPropertyChanged(nameof(HelpLabel_ThirdLine));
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

        public bool ActionButtonEnabled
        {
            get => _actionButtonEnabled;
            set
            {
                _actionButtonEnabled = value;
                NotifyPropertyChanged(nameof(ActionButtonEnabled));
            }
        }

        public bool ActionButtonVisible
        {
            get => _ActionButtonVisible;
            set
            {
                _ActionButtonVisible = value;
                NotifyPropertyChanged(nameof(ActionButtonVisible));
            }
        }

        public string ActionButtonToolTip
        {
            get => _actionButtonToolTip;
            set
            {
                _actionButtonToolTip = value;
                NotifyPropertyChanged(nameof(ActionButtonToolTip));
            }
        }

        protected void RaiseLoggedEvent(FileMessageEventArgs e)
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a null invocation; the other Raise
            // methods follow the same pattern.
            var handler = OnLoggedMessage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void RaiseBrowseCompletedEvent(FileActionEventArgs e)
        {
            var handler = OnFileBrowseCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected void RaiseFileActionEvent(FileActionEventArgs e)
        {
            var handler = OnFileActionClicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected void RaiseFileDragDropped(FileActionEventArgs e)
        {
            var handler = OnFileDragDropped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Shared end point of a drop and a browse, and callable by the host with a recent file.
        /// The white background marks a selection, against the transparent one set by
        /// ClearSelectedPath. The path is stored and the button enabled before the events fire, so
        /// a handler of OnFileBrowseCompleted already sees the selection in place.
        /// </summary>
        public void SetSelectedPath(RecentFileSelectedArgs args)
        {
            txt_droppedOrBrowsedTarget.Background = new SolidColorBrush(Colors.White);
            var fileNameIn = args.Path;
            txt_droppedOrBrowsedTarget.Text = fileNameIn;
            _selectedPath = fileNameIn;
            btn_action.IsEnabled = true;

            RaiseLoggedEvent(new FileMessageEventArgs("Selected file: {0}", fileNameIn));
            // A drop also ends here, so it raises OnFileBrowseCompleted as well.
            RaiseBrowseCompletedEvent(new FileActionEventArgs(fileNameIn));
        }
        private void txt_fileNameSelected_PreviewDrop(object sender, DragEventArgs e)
        {
            RaiseLoggedEvent(new FileMessageEventArgs("Launched from DragDrop"));
            // Clearing first means a drop that carries no file list leaves the control empty, with
            // its action button disabled.
            ClearSelectedPath();

// Note that you can have more than one file.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            // GetData returns null when the drop holds no FileDrop data, such as dragged plain
            // text.
            if (files == null)
            {
                return;
            }

            // With several files only the first is kept; for three dropped files the log reports
            // the count 3 and names the first path.
            if (files.Length != 1)
                RaiseLoggedEvent(new FileMessageEventArgs(files.Length + " directories were passed. Only using " + files[0] + " as target. I hope that's ok!"));

            SetSelectedPath(new RecentFileSelectedArgs(files[0]));
        }
        /// <summary>
        /// Marking the preview drag-over as handled keeps the TextBox's built-in text drag handling
        /// from rejecting file data, so the drop reaches PreviewDrop.
        /// </summary>
        private void txt_fileNameSelected_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }
        private void txt_fileNameSelected_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Shows the copy cursor; the dropped file is only read as a path and is not moved.
            e.Effects = DragDropEffects.Copy;
        }
        /// <summary>
        /// Sends the stored path; in this code the button is enabled by SetSelectedPath and
        /// disabled by ClearSelectedPath whenever the path is emptied.
        /// </summary>
        private void btn_action_Click(object sender, RoutedEventArgs e)
        {
            RaiseFileActionEvent(new FileActionEventArgs(_selectedPath));
        }
        private void btn_browse_Click(object sender, RoutedEventArgs e)
        {
            // Clearing before the dialog opens means that cancelling it leaves no selection and
            // the action button disabled.
            ClearSelectedPath();

            var ofd = new OpenFileDialog();

            if (!string.IsNullOrEmpty(FileFilter))
                ofd.Filter = FileFilter;

            // Directory.Exists guards against a saved folder that has since been removed; in that
            // case the type hint decides instead.
            if (!string.IsNullOrEmpty(LastUsedDirectory) && Directory.Exists(LastUsedDirectory))
                ofd.InitialDirectory = LastUsedDirectory;
            else
            {
                switch (FileTypeHint)
                {
                    case FileActionTypeHint.Image:
                        ofd.InitialDirectory = Environment.GetFolderPath(
                            Environment.SpecialFolder.MyPictures);
                        break;

                    case FileActionTypeHint.Firwmare:
                    // Personal is the user's Documents folder.
                    case FileActionTypeHint.Config:
                        ofd.InitialDirectory =
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.Personal
                            );
                        break;
                }
            }

            var open = ofd.ShowDialog();

            // ShowDialog returns a nullable bool, and both false and null count as a cancel.
            if (open != true)
                return;

            var fileNameIn = string.Copy(ofd.FileName);

            // Stores the chosen file's folder as the next start folder; for example,
            // C:\Logos\a.png gives C:\Logos.
            LastUsedDirectory = Path.GetDirectoryName(fileNameIn);

            SetSelectedPath(new RecentFileSelectedArgs(fileNameIn));
        }

        /// <summary>
        /// Resets the display, the stored path and the button together; both input handlers call it
        /// before they look at the new input.
        /// </summary>
        internal void ClearSelectedPath()
        {
            txt_droppedOrBrowsedTarget.Background = new SolidColorBrush(Colors.Transparent);
            txt_droppedOrBrowsedTarget.Text = string.Empty;
            _selectedPath = string.Empty;
            btn_action.IsEnabled = false;
        }
        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Backing fields: the visible text defaults come from resources, the action button starts
        /// visible but disabled, and the action text stays a placeholder until the host sets
        /// ActionText.
        /// </summary>
        private bool _actionButtonEnabled;
        private bool _ActionButtonVisible = true;
        private string _selectedPath = string.Empty;
        private string _browseText = Properties.Resources.STR_BROWSE;
        private string _actionText = "Call ActionText = \"Your String\"";
        private string _helpLabel_line1 = Properties.Resources.DRAG_FILE_HERE;
        private string _helpLabel_line2 = Properties.Resources.STR_OR;
        private string _helpLabel_line3 = Properties.Resources.CLICK_BROWSE_SELECT_FILE;
        private string _actionButtonToolTip = Properties.Resources.CLICK_TO_APPLY;
        private string _lastUsedDirectory = string.Empty;

        #endregion

        /// <summary>
        /// InitializeComponent creates the named elements that the handlers and ClearSelectedPath
        /// use; setting DataContext to this lets the XAML bind straight to the properties above.
        /// </summary>
        public DropOrBrowserLoaderControl()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}

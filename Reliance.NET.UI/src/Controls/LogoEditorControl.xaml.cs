/*
 * An editor for one printer logo that turns a source image into a dithered logo, shows it and
 * saves it. A change to the dither choice, gray level or invert switch, or a newly loaded image,
 * calls UpdateLogoByTag. That method reads the image from OriginalLogoPath on a worker task,
 * scales it to at most 640 dots wide, dithers it, optionally inverts it, and passes the bytes back
 * to the UI thread. ReceiveNewImage then replaces Logo, builds the hex and ASCII command text from
 * Index and the image height, notifies ImageLoadedFunc and writes the PNG to OutLogoPath through
 * Commit. The print and delete buttons only pass Index to the host's callbacks.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DrawingSize = System.Drawing.Size;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ZenvoVo.Core;
using ZenvoVo.Imaging;
using MessageBox = System.Windows.MessageBox;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using Clipboard = System.Windows.Clipboard;
using Color = System.Drawing.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using DragDropEffects = System.Windows.DragDropEffects;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using TabControl = System.Windows.Controls.TabControl;
using UserControl = System.Windows.Controls.UserControl;

namespace Reliance.NET.UI.Controls
{
    /// <summary>
    /// Interaction logic for LogoEditorControl.xaml
    /// </summary>
    public partial class LogoEditorControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Host callbacks: one receives the logo after each regeneration, the other two receive
        /// Index for print and delete requests.
        /// </summary>
        public delegate void ImageLoadedHandler(IPrintLogo logo);
        public delegate void PrintRequestedLogoHandler(int index);
        public delegate void DeleteLogoHandler(int index);

        /// <summary>
        /// Wider images are scaled down to this width in UpdateLogoByTag; narrower ones keep their
        /// size.
        /// </summary>
        private const int MaxRelianceLogoWidth = 640;
        /// <summary>
        /// Starting gray level that every constructor assigns to Level.
        /// </summary>
        private const byte DefaultGrayLevel = 127;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Prefix of LogoID; every constructor sets it before Index, because the Index setter
        /// builds LogoID from it.
        /// </summary>
        private readonly string _tag;
        private IPrintLogo _logo;

        private readonly CustomDialogHelper _dialoger;

        private string _originalPath;
        private string _outLogoPath;
        private string _logoId;
        private double _level;
        private int _index;

        private bool _isAdvancedControlEnabled;
        private string _hexCommand;
        private string _asciiCommand;

        public PrintRequestedLogoHandler LogoPrintFunc { get; set; }
        public DeleteLogoHandler LogoDeleteFunc { get; set; }
        public ImageLoadedHandler ImageLoadedFunc { get; set; }

        public string LogoID
        {
            get => _logoId;
            private set
            {
                _logoId = value;
                NotifyPropertyChanged("LogoId");
            }
        }

        /// <summary>
        /// Builds an editor from an image file. OutLogoPath uses a two-digit file number, so index
        /// 3 gives reliance_logo_03.png in the tools logo directory. OriginalLogoPath, Index and
        /// Level are all set before UpdateLogoByTag, because the worker reads the path and level
        /// and the result handler uses Index.
        /// </summary>
        public LogoEditorControl(string originalPath, string tag, int index)
        {
            InitializeComponent();

            _tag = tag;

            OutLogoPath =
                Path.Combine(
                    App.RelianceToolsLogoDirectory,
                    $"reliance_logo_{index:D2}.png");

            OriginalLogoPath = originalPath;

            Index = index;
            Level = DefaultGrayLevel;

            // Generation is skipped in the designer, so no image file is read at design time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UpdateLogoByTag();
            }

            DataContext = this;

            var main = Application.Current.MainWindow as MetroWindow;

            _dialoger = new CustomDialogHelper(main);
        }

        /// <summary>
        /// Builds an editor from an encoded logo; no source or output path is set, so
        /// IsAdvancedControlEnabled keeps its default false and no regeneration starts here.
        /// </summary>
        public LogoEditorControl(string base64Encoding, int index)
        {
            InitializeComponent();

            _tag = "Logo";

            Logo = BasePrintLogo.NewFromBase64String(base64Encoding);

            Index = index;
            Level = DefaultGrayLevel;

            DataContext = this;

            var main = Application.Current.MainWindow as MetroWindow;

            _dialoger = new CustomDialogHelper(main);
        }

        /// <summary>
        /// Same as the base64 constructor, but takes a logo object directly.
        /// </summary>
        public LogoEditorControl(BasePrintLogo logo, int index)
        {
            InitializeComponent();

            _tag = "Logo";

            Logo = logo;

            Index = index;
            Level = DefaultGrayLevel;

            DataContext = this;

            var main = Application.Current.MainWindow as MetroWindow;

            _dialoger = new CustomDialogHelper(main);
        }

        public string HexCommand
        {
            get => _hexCommand;
            set
            {
                _hexCommand = value;
                NotifyPropertyChanged(nameof(HexCommand));
            }
        }

        public string ASCIICommand
        {
            get => _asciiCommand;
            set
            {
                _asciiCommand = value;
                NotifyPropertyChanged(nameof(ASCIICommand));
            }
        }

        public string OutLogoPath
        {
            get => _outLogoPath;
            set
            {
                _outLogoPath = value;
                NotifyPropertyChanged(nameof(OutLogoPath));
            }
        }

        /// <summary>
        /// Each change to the source path also decides IsAdvancedControlEnabled again; File.Exists
        /// is false for a missing, null or empty path, which turns those controls off.
        /// </summary>
        public string OriginalLogoPath
        {
            get => _originalPath;
            set
            {
                IsAdvancedControlEnabled = File.Exists(value);

                _originalPath = value;
                NotifyPropertyChanged(nameof(OriginalLogoPath));
            }
        }

        /// <summary>
        /// The setter also announces ImageData, because that preview is computed from the logo.
        /// </summary>
        public IPrintLogo Logo
        {
            get => _logo;
            private set
            {
                _logo = value;
                NotifyPropertyChanged(nameof(Logo));
                NotifyPropertyChanged(nameof(ImageData));
            }
        }

        /// <summary>
        /// Converted anew on every read, and null while no logo is set.
        /// </summary>
        public ImageSource ImageData => _logo?.ImageData.ToWpfBitmap();

        public double Level
        {
            get => _level;
            set
            {
                _level = value;
                NotifyPropertyChanged(nameof(Level));
            }
        }

        public bool IsAdvancedControlEnabled
        {
            get => _isAdvancedControlEnabled;
            set
            {
                _isAdvancedControlEnabled = value;
                NotifyPropertyChanged(nameof(IsAdvancedControlEnabled));
                Log.Info(
                    "Advanced control state was {0} because the original source was: {1}",
                    value ? "enabled" : "disabled",
                    value ? "valid" : "not found");
            }
        }

        /// <summary>
        /// Each change rebuilds LogoID; with the tag "Logo" and index 2 it becomes "Logo 2".
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                LogoID = $"{_tag} {_index}";
                NotifyPropertyChanged(nameof(Index));
                NotifyPropertyChanged(nameof(LogoID));
            }
        }

        /// <summary>
        /// Announces the logo to bindings again, then deletes any existing file at OutLogoPath
        /// before Logo.Save writes the new one.
        /// </summary>
        public void Commit()
        {
            NotifyPropertyChanged(nameof(Logo));
            NotifyPropertyChanged(nameof(ImageData));

            if (File.Exists(OutLogoPath))
                File.Delete(OutLogoPath);

            Logo.Save(OutLogoPath);
        }

        private void DitherAlgorithm_Changed(object sender, SelectionChangedEventArgs e)
        {
            Log.Trace("dither changed: {0}", dither.SelectedItem);
            UpdateLogoByTag(invert.IsOn);
        }

        /// <summary>
        /// Regenerates when the mouse is released, not on each Level change, so dragging the level
        /// control starts one worker task rather than many.
        /// </summary>
        private void Level_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Log.Trace("gray level changed: {0}", Level);
            UpdateLogoByTag(invert.IsOn);
        }

        private void Invert_Click(object sender, RoutedEventArgs e)
        {
            var isInvert = invert.IsOn;
            Log.Trace("invert change: {0}", invert.IsEnabled);
            UpdateLogoByTag(isInvert);
        }

        #region Logo Functions

        private void btnTestPrint_Click(object sender, RoutedEventArgs e)
        {
            LogoPrintFunc?.Invoke(Index);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            LogoDeleteFunc?.Invoke(Index);
        }

        /// <summary>
        /// Copies the chosen image into LOGO_ROOT under its own file name and returns the new path.
        /// It returns the empty string for empty input or for any copy error, which is only logged.
        /// </summary>
        private static string CopyImageToLogoDir(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            try
            {
                var dest =
                    Path.Combine(
                        Properties.Settings.Default.LOGO_ROOT,
                        Path.GetFileName(path)
                    );

                // File.Copy fails when a file is copied onto itself, so an image that already sits
                // at the destination goes through a temp file instead.
                if (!dest.Equals(path))
                {
                    File.Copy(path, dest, true);
                }
                else
                {
                    var temp = Path.GetTempFileName();

                    File.Copy(path, temp, true);
                    File.Delete(dest);
                    File.Copy(temp, dest);
                    File.Delete(temp);
                }

                return dest;
            }
            catch (Exception e)
            {
                Log.Error("Failed to copy logo: {0}", e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The dither choice and level are read on the UI thread, because the worker task cannot
        /// touch the controls. The catch only covers this setup and the task start; a failure
        /// inside the task, which runs after this method has returned, is logged by its
        /// continuation.
        /// </summary>
        private void UpdateLogoByTag(bool doInvert = false)
        {
            if (!IsInitialized)
            {
                Log.Info("Not initialized, skipping update logo");
                return;
            }

            DitherAlgorithms ditherAlgo;
            byte ditherLevel;

            try
            {
                ditherAlgo = (DitherAlgorithms)dither.SelectedItem;
                ditherLevel = (byte)Level;

                Task.Factory.StartNew(() =>
                {
                    // OriginalLogoPath is read inside the task, so a path changed after the call
                    // but before the task runs is the one that gets used.
                    var logoFile = BinaryFile.From(OriginalLogoPath);

                    // When the loaded file reports Empty the task stops, and Logo and the saved
                    // PNG stay as they were.
                    if (logoFile.Empty)
                    {
                        Log.Info("No logo specified, aborting");
                        return;
                    }

                    var logo = new BasePrintLogo(logoFile);

                    // Example: a logo 1280 wide and 401 high gives scaleFactor 0.5 and a new size
                    // of 640 by 200, with the height truncated by the int cast.
                    if (logo.Dimensions.WidthDots > MaxRelianceLogoWidth)
                    {
                        var scaleFactor = MaxRelianceLogoWidth / (double)logo.Dimensions.WidthDots;
                        logo.Resize(new DrawingSize(MaxRelianceLogoWidth, (int)(logo.Dimensions.Height * scaleFactor)));
                    }

                    // Dithering comes before inversion, so the inversion flips the already
                    // dithered image.
                    logo.ApplyDithering(ditherAlgo, ditherLevel);

                    if (doInvert)
                    {
                        logo.ApplyColorInversion();
                    }

                    var bytes = logo.ImageData.ToByteArray();

                    // Dispatcher.Invoke runs ReceiveNewImage on the UI thread and blocks the
                    // worker until it finishes, because that method sets bound properties and
                    // writes the file.
                    Dispatcher?.Invoke(() =>
                    {
                        ReceiveNewImage(bytes);
                    });
                }).ContinueWith(t => Log.Error("Failed to load logo: {0}", t.Exception?.GetBaseException().Message),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                Log.Error("Failed to load logo: {0}", e.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread after each regeneration. Logo is replaced first, so the command
        /// text below uses the new height, and ImageLoadedFunc sees the logo before Commit writes
        /// it to disk.
        /// </summary>
        private void ReceiveNewImage(byte[] newLogoBytes)
        {
            Logo = new BasePrintLogo(BinaryFile.From(newLogoBytes));

            // Height is split into a high byte and a low byte. For example, a height of 300 gives
            // heightHigh 1 and heightLow 44, written as 0x01 0x2C.
            var heightHigh = Logo.Dimensions.Height / 256;
            var heightLow = Logo.Dimensions.Height - 256 * heightHigh;

            // The number after 0xFA is Index + 1 as two hex digits, so Index 0 writes 0x01 and
            // Index 10 writes 0x0B; the ASCII form carries the same numbers in decimal.
            HexCommand = $" 0x1B 0xFA 0x{Index + 1:X2} 0x00 0x00 0x{heightHigh:X2} 0x{heightLow:X2}";
            ASCIICommand = $" ESC {{}} {Index + 1} 0 0 {heightHigh} {heightLow}";

            ImageLoadedFunc?.Invoke(Logo);

            Commit();
        }

        /// <summary>
        /// Handles a chosen image file: it copies the file into the logo folder, points
        /// OriginalLogoPath at the copy, waits for the confirmation message's task to complete,
        /// then regenerates with the current invert state. A failed copy returns early, leaving
        /// only the log entry written by CopyImageToLogoDir.
        /// </summary>
        private async void LoadImage_Handler(object sender, FileActionEventArgs e)
        {
            var outPath = CopyImageToLogoDir(e.FilePath);

            if (string.IsNullOrEmpty(outPath))
                return;

            try
            {
                OriginalLogoPath = outPath;
                await _dialoger.Parent.ShowMessageAsync(
                    Properties.Resources.STR_LOADED,
                    Properties.Resources.THIS_LOG_CAN_NOW_BE_USED,
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings);

                UpdateLogoByTag(invert.IsOn);
            }
            catch (Exception ex)
            {
                // Errors from setting the path, from the message dialog or from starting the
                // update land here and are shown as an error message.
                Log.Error("Failed to export logos to staging area: {0}", ex.Message);

                await _dialoger.Parent.ShowMessageAsync(
                    Properties.Resources.STR_ERROR,
                    Properties.Resources.FAILED_TO_LOAD_SELECTED_LOGO,
                    MessageDialogStyle.Affirmative,
                    _dialoger.Settings
                );
            }
        }

        #endregion Logo Functions

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}

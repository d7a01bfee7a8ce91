using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using Reliance.NET.UI.Properties;
using System;
using System.ComponentModel;
using System.Windows;

namespace Reliance.NET.UI.Controls
{
	/// <summary>
	///     A progress dialog which supports thread-safe updates.
	/// </summary>
	/// <seealso cref="MahApps.Metro.SimpleChildWindow.ChildWindow" />
	/// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
	/// <seealso cref="ZenvoVo.Core.IProgressMonitor" />
	public partial class SafeProgressDialog : MahApps.Metro.SimpleChildWindow.ChildWindow, INotifyPropertyChanged, IProgressMonitor
	{
		/// <summary>
		///     The progress window's title
		/// </summary>
		private string _mTitle;

		/// <summary>
		///     The window's message
		/// </summary>
		private string _mMessage;

		/// <summary>
		/// The window's exit button message
		/// </summary>
		private string _mExitButtonMessage;

		/// <summary>
		///     The progress
		/// </summary>
		private double _mProgress;

		/// <summary>
		///     Is the progress indeterminate
		/// </summary>
		private bool _mIsIndeterminate;

		/// <summary>
		///     Should the progress bar be shown.
		/// </summary>
		private bool _mShowProgressBar;

		/// <summary>
		/// Should the exit button be shown
		/// </summary>
		private bool _mShowExitButton;
		
		/// <summary>
		///     Initializes a new instance of the <see cref="SafeProgressDialog" /> class.
		/// </summary>
		public SafeProgressDialog()
		{
			InitializeComponent();
			// Bindings in the XAML resolve against this instance, so the properties here are the
			// binding sources.
			DataContext = this;
			// Monitor forwards the flashing events to this dialog.
			Monitor = new MonitorWrapper( this );
		}

		/// <summary>
		/// Within this class it is raised only by the exit button; other ways of closing do not
		/// raise it.
		/// </summary>
		public event EventHandler OnDialogClosed;
		
		public MonitorWrapper Monitor { get; }

		protected void RaiseDialogClosed()
		{
			// Reading the delegate once means it does nothing when no handler is attached.
			OnDialogClosed?.Invoke( this, EventArgs.Empty );
		}
		/// <summary>
		///     Gets or sets the window's title.
		/// </summary>
		/// <value>
		///     The window's title.
		/// </value>
		public string WindowTitle
		{
			get => _mTitle;
			set
			{
				_mTitle = value;
				NotifyPropertyChanged( nameof(WindowTitle) );
			}
		}

		/// <summary>
		///     Gets or sets the message that is shown to the user.
		/// </summary>
		/// <value>
		///     The message that is shown to the user.
		/// </value>
		public string Message
		{
			get => _mMessage;
			set
			{
				_mMessage = value;
				NotifyPropertyChanged( nameof(Message) );
			}
		}

		/// <summary>
		/// Gets or sets the exit button message.
		/// </summary>
		/// <value>
		/// The exit button message.
		/// </value>
		public string ExitButtonMessage
		{
			get => _mExitButtonMessage;
			set
			{
				_mExitButtonMessage = value;
				NotifyPropertyChanged( nameof(ExitButtonMessage) );
			}
		}

		/// <summary>
		///     Gets or sets the progress.
		/// </summary>
		/// <value>
		///     The progress.
		/// </value>
		public double Progress
		{
			get => _mProgress;
			set
			{
				_mProgress = value;
				NotifyPropertyChanged( nameof(Progress) );
			}
		}

		/// <summary>
		///     Gets or sets a value indicating whether this instance is indeterminate.
		/// </summary>
		/// <value>
		///     <c>true</c> if this instance is indeterminate; otherwise, <c>false</c>.
		/// </value>
		public bool IsIndeterminate
		{
			get => _mIsIndeterminate;
			set
			{
				_mIsIndeterminate = value;
				NotifyPropertyChanged( nameof(IsIndeterminate) );
			}
		}


		/// <summary>
		///     Gets or sets a value indicating whether to show the progress bar.
		/// </summary>
		/// <value>
		///     <c>true</c> if  the progress bar should be shown; otherwise, <c>false</c>.
		/// </value>
		public bool ShowProgressBar
		{
			get => _mShowProgressBar;
			set
			{
				_mShowProgressBar = value;
				NotifyPropertyChanged( nameof(ShowProgressBar) );
			}
		}

		private void btnExit_Click( object sender, RoutedEventArgs e )
		{
			// The dialog is closed before listeners are notified, so handlers see IsOpen already
			// false.
			IsOpen = false;
			
			RaiseDialogClosed();
		}

		/// <summary>
		/// Gets or sets a value indicating whether [show exit button].
		/// </summary>
		/// <value>
		/// True if [show exit button]; otherwise, false.
		/// </value>
		public bool ShowExitButton
		{
			get => _mShowExitButton;
			set
			{
				_mShowExitButton = value;
				NotifyPropertyChanged( nameof(ShowExitButton) );
			}
		}

		/// <summary>
		///     Reports the failure.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">The arguments.</param>
		public void ReportFailure( string format, params object[] args )
		{
			// The title is set before the message; progress and visibility stay as they were.
			WindowTitle = Properties.Resources.STR_ERROR;
			Message = string.Format( format, args );
		}

		/// <summary>
		///     Reports the message.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="args">The arguments.</param>
		public void ReportMessage( string format, params object[] args )
		{
			// Overwrites the title, so a message that follows a failure replaces the error title.
			WindowTitle = Properties.Resources.STR_INFORMATION;
			Message = string.Format( format, args );
		}

		/// <summary>
		///     Reports the progress.
		/// </summary>
		/// <param name="progress">The progress.</param>
		public void ReportProgress( double progress )
		{
			// Progress is not clamped. The ProgressBar's default range of 0 to 100 applies, so 50
			// fills half the bar and 0.5 fills half a percent.
			Progress = progress;
		}

		/// <summary>
		///     Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		///     Notifies the property changed.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void NotifyPropertyChanged( string propertyName )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}
	}

	/// <summary>
	/// Routes ProgressMonitor events to the parent dialog. Only progress and message events are
	/// forwarded, so ReportFailure is never reached from here.
	/// </summary>
	public class MonitorWrapper : ProgressMonitor
	{
		private readonly SafeProgressDialog _mParent;
		
		public MonitorWrapper(SafeProgressDialog parent)
		{
			_mParent = parent;

			OnFlashProgressUpdated += ( sender, args ) =>
			{
				_mParent.ReportProgress( args.Progress );
			};

			OnFlashMessage += (sender, args) =>
			{
				// args.Message is passed as an argument, so a brace in it is shown as written.
				_mParent.ReportMessage( "{0}", args.Message );
			};
			
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Reliance.NET.UI;
using NLog;

/// <summary>
/// ViewModel for the Date Time Dialog.
/// </summary>
public class DateTimeDialogViewModel : INotifyPropertyChanged
{
    private DateTime? _date;
    private TimeZoneInfo _selectedTimeZoneInfo = TimeZoneInfo.Local;
    /// <summary>
    /// Slots fill in order from the first four lines of the embedded time_zones resource. A line
    /// that is missing or fails to parse leaves its slot null.
    /// </summary>
    private readonly TimeZoneInfo[] _timeZones = new TimeZoneInfo[4];
    private bool _respectDaylightSavings = true;
    private readonly DispatcherTimer _timer;
    private bool _synchronizeDate;
    private bool _dateSetByTimeZone;
    private int _selectedTimeZone;
    private readonly static Logger Log = LogManager.GetCurrentClassLogger();
    private readonly TaskCompletionSource<string> _tcs;

    /// <summary>
    /// Gets or sets the date time.
    /// </summary>
    public DateTime? Date
    {
        get => _date;
        set
        {
            // A date the user picks, rather than one from the selected zone, stops the timer
            // from overwriting it; choosing a zone again resumes it.
            _synchronizeDate = _dateSetByTimeZone;
            _dateSetByTimeZone = false;
            _date = value;
            OnPropertyChanged(nameof(Date));
        }
    }

    /// <summary>
    /// Gets the time zones.
    /// </summary>
    public List<string> TimeZones { get; set; }

    /// <summary>
    /// Gets or sets the selected time zone index.
    /// </summary>
    public int SelectedTimeZone
    {
        get => _selectedTimeZone;
        set
        {
            _selectedTimeZone = value;
            OnPropertyChanged(nameof(SelectedTimeZone));
            DetermineTimeZone();
        }
    }

    /// <summary>
    /// Gets the Ok command.
    /// </summary>
    public ICommand OkCommand { get; }

    /// <summary>
    /// Gets the Cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeDialogViewModel"/> class.
    /// </summary>
    /// <param name="tcs">The task completion source.</param>
    public DateTimeDialogViewModel(TaskCompletionSource<string> tcs)
    {
        _tcs = tcs;
        OkCommand = new RelayCommand(Ok);
        CancelCommand = new RelayCommand(Cancel);

        // Each line of the resource is a TimeZoneInfo serialized string. Only the first four lines
        // are read, one per slot in _timeZones.
        using (Stream? resourceStream = typeof(DateTimeDialogViewModel).Assembly.GetManifestResourceStream("Reliance.NET.UI.Resources.time_zones.txt"))
        using (StreamReader reader = new(resourceStream!))
        {
            for (int index = 0; index < _timeZones.Length; index++)
            {
                if (reader.EndOfStream)
                {
                    Log.Debug("Error: Reached the end of the file before reading all time zones.");
                    break;
                }

                string? timeZone = reader.ReadLine();
                if (timeZone != null)
                {
                    try
                    {
                        _timeZones[index] = TimeZoneInfo.FromSerializedString(timeZone);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"Error reading time zone: {ex.Message}");
                    }
                }
                else
                {
                    Log.Debug("Error: Encountered a null line while reading time zones.");
                }
            }
        }

        // Defaults
        Date = DateTime.Now;
        // Setting this runs DetermineTimeZone, which replaces the Date set above with the time for
        // index 0, the local zone.
        SelectedTimeZone = 0;

        // Initialize TimeZones list
        TimeZones =
        [
            "Local Time", "Pacific Daylight Time", "Mountain Standard Time",
            "Mountain Daylight Time", "Central Daylight Time", "Eastern Daylight Time"
        ];

        // Refreshes Date every second from the selected zone while _synchronizeDate is true.
        _timer = new()
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _timer.Tick += (_, _) =>
        {
            if (!_synchronizeDate)
            {
                return;
            }
            SetDateFromTimeZone();
        };
        _timer.Start();
        // Ticks are raised through the dispatcher that is running this constructor, so the flag is
        // set before the first tick can run.
        _synchronizeDate = true;
    }

    /// <summary>
    /// Determines the selected time zone and sets the date accordingly.
    /// </summary>
    private void DetermineTimeZone()
    {
        // Reset on every selection so that only index 2 turns off daylight saving.
        _respectDaylightSavings = true;

        // Indexes follow the TimeZones list: 1 uses slot 0, both 2 and 3 use slot 1, 4 uses slot 2
        // and 5 uses slot 3. Index 0 and any other value use the local zone.
        switch (SelectedTimeZone)
        {
            case 1:
                _selectedTimeZoneInfo = _timeZones[0];
                break;
            case 2:
                _selectedTimeZoneInfo = _timeZones[1];
                _respectDaylightSavings = false;
                break;
            case 3:
                _selectedTimeZoneInfo = _timeZones[1];
                break;
            case 4:
                _selectedTimeZoneInfo = _timeZones[2];
                break;
            case 5:
                _selectedTimeZoneInfo = _timeZones[3];
                break;
            default:
                _selectedTimeZoneInfo = TimeZoneInfo.Local;
                break;
        }

        SetDateFromTimeZone();
    }

    /// <summary>
    /// Sets the date from the selected time zone.
    /// </summary>
    private void SetDateFromTimeZone()
    {
        DateTime newDate;
        var utcNow = DateTime.UtcNow;
        if (_respectDaylightSavings)
        {
            // The zone's adjustment rules apply, so the offset changes with daylight saving.
            newDate = TimeZoneInfo.ConvertTimeFromUtc(utcNow, _selectedTimeZoneInfo);
        }
        else
        {
            // Uses the fixed base offset all year. With a -7 h offset, 18:00 UTC always gives
            // 11:00.
            newDate = utcNow + _selectedTimeZoneInfo.BaseUtcOffset;
        }

        _dateSetByTimeZone = true;
        Date = newDate;
    }

    /// <summary>
    /// Executes the Ok command.
    /// </summary>
    private void Ok()
    {
        _timer.Stop();
        if (Date != null)
        {
            // The result has minute precision and no seconds. A null Date falls back to UTC now,
            // not to the selected zone.
            _tcs.SetResult(Date.Value.ToString("yyyy-MM-dd HH:mm"));
        }
        else
        {
            _tcs.SetResult(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm"));
        }
    }

    /// <summary>
    /// Executes the Cancel command.
    /// </summary>
    private void Cancel()
    {
        _timer.Stop();
        // A null result tells the awaiting caller the dialog was cancelled. Only one of Ok or
        // Cancel can complete the task, because a second SetResult throws.
        _tcs.SetResult(null);
    }

    /// <summary>
    /// Occurs when a property value changes.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raises the PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

// Stand-in for MahApps.Metro's DateTimePicker: a date picker and a time box (HH:mm:ss) editing one
// SelectedDateTime.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    [TemplatePart(Name = DatePart, Type = typeof(DatePicker))]
    [TemplatePart(Name = TimePart, Type = typeof(TextBox))]
    public class DateTimePicker : Control
    {
        private const string DatePart = "PART_Date";
        private const string TimePart = "PART_Time";
        /// <summary>
        /// Time is always shown and parsed as HH:mm:ss in the invariant culture in this stub,
        /// unlike MahApps, whose picker formats by its Culture property.
        /// </summary>
        private const string TimeFormat = "HH':'mm':'ss";

        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register(
            nameof(SelectedDateTime), typeof(DateTime?), typeof(DateTimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DateTimePicker)d).ShowValue()));

        private DatePicker _mDate;
        private TextBox _mTime;
        private bool _mShowing;

        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        public DateTime? SelectedDateTime
        {
            get => (DateTime?)GetValue(SelectedDateTimeProperty);
            set => SetValue(SelectedDateTimeProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_mDate != null) _mDate.SelectedDateChanged -= OnDateChanged;
            if (_mTime != null)
            {
                _mTime.LostKeyboardFocus -= OnTimeLeft;
                _mTime.KeyDown -= OnTimeKey;
            }
            _mDate = GetTemplateChild(DatePart) as DatePicker;
            _mTime = GetTemplateChild(TimePart) as TextBox;
            if (_mDate != null) _mDate.SelectedDateChanged += OnDateChanged;
            if (_mTime != null)
            {
                _mTime.LostKeyboardFocus += OnTimeLeft;
                _mTime.KeyDown += OnTimeKey;
            }
            ShowValue();
        }

        private void OnDateChanged(object sender, SelectionChangedEventArgs e) => TakeValue();

        private void OnTimeLeft(object sender, KeyboardFocusChangedEventArgs e) => TakeValue();

        private void OnTimeKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) TakeValue();
        }

        private void ShowValue()
        {
            if (_mDate == null || _mTime == null) return;
            _mShowing = true;
            _mDate.SelectedDate = SelectedDateTime?.Date;
            _mTime.Text = SelectedDateTime?.ToString(TimeFormat, CultureInfo.InvariantCulture) ?? string.Empty;
            _mShowing = false;
        }

        /// <summary>
        /// Joins the picked date with the typed time. A time that does not parse as a time of day
        /// keeps the previous one (midnight when there was none); no date clears the value.
        /// </summary>
        private void TakeValue()
        {
            if (_mShowing || _mDate == null || _mTime == null) return;
            if (!(_mDate.SelectedDate is DateTime date))
            {
                SelectedDateTime = null;
                return;
            }
            var valid = TimeSpan.TryParse(_mTime.Text, CultureInfo.InvariantCulture, out var time)
                        && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);
            SelectedDateTime = date.Date + (valid ? time : SelectedDateTime?.TimeOfDay ?? TimeSpan.Zero);
            // Shows the value as taken, also when it did not change (e.g. a rejected time).
            ShowValue();
        }
    }
}

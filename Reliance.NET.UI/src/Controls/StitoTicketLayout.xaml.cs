/*
 * Editable model and view for one printer ticket template, identified by TabIndex, holding an
 * enabled flag, a sentry keyword and eight field keywords. Save writes the template and then each
 * of the eight fields to the printer one at a time. GetData reads them back in the same order and
 * applies them on the UI thread. Every property assignment goes through SetField, which raises
 * PropertyChanged and LayoutChanged only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using NLog;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace Reliance.NET.UI.Controls
{
    public partial class StitoTicketLayout : UserControl, INotifyPropertyChanged
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private int _tabIndex;
        private bool _layoutEnabled;
        private string _tabName = string.Empty;
        private string _sentryKeyword = string.Empty;
        private string _field1 = string.Empty;
        private string _field2 = string.Empty;
        private string _field3 = string.Empty;
        private string _field4 = string.Empty;
        private string _field5 = string.Empty;
        private string _field6 = string.Empty;
        private string _field7 = string.Empty;
        private string _field8 = string.Empty;
        /// <summary>
        /// Selects which of Field5 to Field8 holds the date-time placeholder. Values 0 to 3 are
        /// recognised.
        /// </summary>
        private int _dateTimeIndex;

        public int TabIndex
        {
            get => _tabIndex;
            set => SetField(ref _tabIndex, value);
        }

        public bool LayoutEnabled
        {
            get => _layoutEnabled;
            set => SetField(ref _layoutEnabled, value);
        }

        public int DateTimeIndex
        {
            get => _dateTimeIndex;

            set
            {
                // SetDateField runs even when the value is unchanged, so the placeholder is
                // written again. It does not clear the previously chosen field.
                SetField(ref _dateTimeIndex, value);
                SetDateField(value);
            }
        }

        public string TabName
        {
            get => _tabName;
            set => SetField(ref _tabName, value);
        }

        public string SentryKeyword
        {
            get => _sentryKeyword;
            set => SetField(ref _sentryKeyword, value);
        }

        public string Field1
        {
            get => _field1;
            set => SetField(ref _field1, value);
        }

        public string Field2
        {
            get => _field2;
            set => SetField(ref _field2, value);
        }

        public string Field3
        {
            get => _field3;
            set => SetField(ref _field3, value);
        }

        public string Field4
        {
            get => _field4;
            set => SetField(ref _field4, value);
        }
        
        public string Field5
        {
            get => _field5;
            set => SetField(ref _field5, value);
        }

        public string Field6
        {
            get => _field6;
            set => SetField(ref _field6, value);
        }
        
        public string Field7
        {
            get => _field7;
            set => SetField(ref _field7, value);
        }

        public string Field8
        {
            get => _field8;
            set => SetField(ref _field8, value);
        }

        /// <summary>
        /// Maps 0 to 3 onto Field5 to Field8. Any other number only logs a warning and leaves the
        /// fields untouched.
        /// </summary>
        private void SetDateField(int fieldNumber) {
            switch (fieldNumber) {
                case 0: Field5 = "<date-time>";
                    break;
                case 1: Field6 = "<date-time>";
                    break;
                case 2: Field7 = "<date-time>";
                    break;
                case 3: Field8 = "<date-time>";
                    break;
                default: Log.Warn($"SetDateField: Invalid field number {fieldNumber}");
                    break;
            }
        }

        public void ResetToDefaults()
        {
            SentryKeyword = string.Empty;
            Field1 = string.Empty;
            Field2 = string.Empty;
            Field3 = string.Empty;
            Field4 = string.Empty;
            // Field5 gets the placeholder directly. DateTimeIndex 5 below falls outside 0 to 3, so
            // SetDateField only logs a warning.
            Field5 = "<date-time>";
            Field6 = string.Empty;
            Field7 = string.Empty;
            Field8 = string.Empty;
            LayoutEnabled = false;
            DateTimeIndex = 5;
        }

        public StitoTicketLayout()
        {
            InitializeComponent();
            DataContext = this;
        }

        public async Task<Tuple<string, bool>[]> Save(ReliancePrinter printer)
        {
            // Holds one (name, success) pair per write: "Keyword" first, then "Field 1" to "Field
            // 8", nine in all.
            List<Tuple<string, bool>> results = new List<Tuple<string, bool>>();

            StitoTemplateConfigurable template = new StitoTemplateConfigurable
            {
                Value = new StitoTemplateConfiguration
                {
                    Index = TabIndex,
                    Enabled = LayoutEnabled,
                    Keyword = new Field {Value = SentryKeyword}
                }
            };

            // The template write is awaited before any field write. A non-success return code is
            // recorded as false, and the field writes still go ahead.
            results.Add(new Tuple<string, bool>("Keyword", await printer.SetConfigurableAsync(template) == ReturnCode.Success));

            // Field values are read by reflection on the property named Field{index + 1}, so index
            // 0 reads Field1. Values are trimmed, and a null value stays null.
            List<StitoFieldConfigurable> fields = Enumerable.Range(0, 8).Select(index =>
                new StitoFieldConfigurable
                {
                    Value = new StitoFieldConfiguration
                    {
                        TemplateIndex = TabIndex,
                        FieldIndex = index,
                        Keyword = new Field
                        {
                            Value = GetType().GetProperty($"Field{index + 1}")?.GetValue(this)?.ToString()?.Trim()
                        }
                    }
                }).ToList();

            // Writes are sent one after another, each awaited, in field order.
            for (int i=0; i<fields.Count; i++)
            {
                results.Add(new Tuple<string, bool>($"Field {i + 1}", await printer.SetConfigurableAsync(fields[i]) == ReturnCode.Success));
            }

            return results.ToArray();
        }

        public async Task GetData(ReliancePrinter printer)
        {
            // Only TabIndex identifies this request; the returned configuration supplies the
            // keyword and the enabled flag.
            StitoTemplateConfiguration templateConfig = await printer.GetConfigurableAsync(new StitoTemplateConfigurable
            {
                Value = new StitoTemplateConfiguration
                {
                    Index = TabIndex,
                    Keyword = new Field()
                }
            });

            List<StitoFieldConfiguration> fields = new List<StitoFieldConfiguration>();

            // Fields are fetched one at a time, so fields[i] holds field index i.
            for (int index = 0; index < 8; index++)
            {
                StitoFieldConfigurable field = new StitoFieldConfigurable
                {
                    Value = new StitoFieldConfiguration
                    {
                        TemplateIndex = TabIndex,
                        FieldIndex = index,
                        Keyword = new Field()
                    }
                };

                StitoFieldConfiguration fieldConfig = await printer.GetConfigurableAsync(field);
                fields.Add(fieldConfig);
            }

            // Values are gathered in a temporary layout first and copied onto this control in a
            // single dispatcher call. The sentry keyword also has NUL characters removed before it
            // is trimmed.
            StitoTicketLayout newLayout = new StitoTicketLayout()
            {
                Field1 = fields[0].Keyword.Value.Trim(),
                Field2 = fields[1].Keyword.Value.Trim(),
                Field3 = fields[2].Keyword.Value.Trim(),
                Field4 = fields[3].Keyword.Value.Trim(),
                Field5 = fields[4].Keyword.Value.Trim(),
                Field6 = fields[5].Keyword.Value.Trim(),
                Field7 = fields[6].Keyword.Value.Trim(),
                Field8 = fields[7].Keyword.Value.Trim(),
                SentryKeyword = templateConfig.Keyword.Value.Replace("\0", "").Trim(),
                TabName = $"Template {TabIndex}"
            };

            // The assignments run on this control's dispatcher so bound properties change on its
            // UI thread. DateTimeIndex and TabIndex are left as they were.
            await Dispatcher.InvokeAsync(() =>
            {
                Field1 = newLayout.Field1;
                Field2 = newLayout.Field2;
                Field3 = newLayout.Field3;
                Field4 = newLayout.Field4;
                Field5 = newLayout.Field5;
                Field6 = newLayout.Field6;
                Field7 = newLayout.Field7;
                Field8 = newLayout.Field8;
                SentryKeyword = newLayout.SentryKeyword;
                TabName = newLayout.TabName;
                LayoutEnabled = templateConfig.Enabled;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised right after every PropertyChanged and carries no property name.
        /// </summary>
        public event EventHandler LayoutChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values, compared with default equality (ordinal for strings), return false and
            // raise no events.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}

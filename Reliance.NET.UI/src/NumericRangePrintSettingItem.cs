/*
 * An integer print setting with Min and Max bounds and a default, which shows its value as text
 * and raises PropertyChanged when Value is assigned. The getter and setter delegates are stored
 * for other code to read or write the setting.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Reliance.NET.UI
{
    public class NumericRangePrintSettingItem : IPrintSettingItem, INotifyPropertyChanged
    {
        private int mValue;

        public string About
        {
            get;
            set;
        }

        public string LabelText
        {
            get;
            set;
        }

        public string CurrentValue
        {
            // Formats Value with the current culture, so 42 gives "42". The empty private setter
            // ignores writes.
            get => $"{Value}";
            private set {}
        }

        public IList<string> Keywords
        {
            get;
            set;
        }

        public int DefaultValue
        {
            get;
            set;
        }

        public ZenvoVo.Reliance.Revlev MinRevision { get; set; }

        /// <summary>
        /// The Value setter does not use Min or Max, so with Max set to 10 it still accepts 12.
        /// </summary>
        public int Min
        {
            get;
            set;
        }

        public int Max
        {
            get;
            set;
        }

        public int Value
        {
            get => mValue;
            set
            {
                // Notifies on every assignment, even when the new value equals the old one.
                mValue = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        public SettingsDelegates.GetInt SettingGetter
        {
            get;
            set;
        }

        public SettingsDelegates.SetInt SettingSetter
        {
            get;
            set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

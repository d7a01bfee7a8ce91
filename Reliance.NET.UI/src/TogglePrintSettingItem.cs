/*
 * Holds one on/off print setting for display and binding: its label texts, search keywords,
 * default value and minimum firmware revision, plus getter and setter delegates of the
 * SettingsDelegates types. The flag is kept in a private field, each assignment to Value raises
 * PropertyChanged, and CurrentValue renders that same flag as text.
 */
using ZenvoVo.Reliance;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Reliance.NET.UI {
    public class TogglePrintSettingItem : IPrintSettingItem, INotifyPropertyChanged {
        private bool mValue;

        public String About { get; set; }
        public String LabelText { get; set; }
        /// <summary>
        /// Formats Value through string interpolation, giving "True" or "False".
        /// </summary>
        public String CurrentValue { get { return $"{Value}"; } private set { } }
        public IList<String> Keywords { get; set; }
        public Boolean DefaultValue { get; set; }
        public Revlev MinRevision { get; set; }
        public Boolean Value {
            get => mValue;
            set {
                mValue = value;
                this.NotifyPropertyChanged("Value");
            }
        }
        public String OnLabel { get; set; }
        public String OffLabel { get; set; }
        public SettingsDelegates.GetBool SettingGetter { get; set; }
        public SettingsDelegates.SetBool SettingSetter { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

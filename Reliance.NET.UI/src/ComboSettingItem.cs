/*
 * A generic combo setting item holds an enum value, and each small subclass fixes it to one enum
 * such as RelianceEjectorMode or PaperSizes, giving a non-generic type. Assigning Value raises
 * PropertyChanged, and CurrentValue turns Value into text. The SettingGetter and SettingSetter
 * delegates are stored here for other code to use when reading or writing the setting.
 */
using ZenvoVo.Reliance.Commands;
using ZenvoVo.Reliance.Configuration;
using Reliance.NET.UI.Models;
using Reliance.NET.UI.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Reliance.NET.UI
{

    public class XAMLComboEjector : ComboPrintSettingItem<RelianceEjectorMode>
    {

    }

    public class XAMLComboNewTicketAction : ComboPrintSettingItem<NewTicketAction>
    {
        /// <summary>
        /// Reads the list from PrintSettingsScreen each time the property is read.
        /// </summary>
        public IEnumerable<NewTicketAction> AvailableActions => PrintSettingsScreen.AvailableNewTicketActions;
    }

    public class XAMLComboTicketTimeoutAction : ComboPrintSettingItem<TicketTimeoutAction>
    {
    }

    public class XAMLComboPrintQuality : ComboPrintSettingItem<ReliancePrintQuality>
    {
    }

    public class XAMLComboPaperSize : ComboPrintSettingItem<PaperSizes>
    {
    }

    public class XAMLComboDotlineInches : ComboPrintSettingItem<DotlineInches>
    {
    }

    public class ComboPrintSettingItem<T> : IPrintSettingItem, INotifyPropertyChanged
        where T : struct, IConvertible
    {
        private T mValue;

        public ComboPrintSettingItem()
        {
            // For example, creating ComboPrintSettingItem<int> compiles but throws here.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
        }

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
            // Uses the enum's ToString, so a defined member shows its name and an undefined
            // numeric value shows its number.
            get => $"{Value}";
            // The empty private setter discards anything assigned, so the text always comes from
            // Value.
            private set {}
        }

        public IList<string> Keywords
        {
            get;
            set;
        }

        public T DefaultValue
        {
            get;
            set;
        }

        public ZenvoVo.Reliance.Revlev MinRevision { get; set; }

        public T Value
        {
            get => mValue;
            set
            {
                // Notifies on every assignment, even when the new value equals the old one.
                mValue = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        public SettingsDelegates.GetEnum<T> SettingGetter
        {
            get;
            set;
        }

        public SettingsDelegates.SetEnum<T> SettingSetter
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

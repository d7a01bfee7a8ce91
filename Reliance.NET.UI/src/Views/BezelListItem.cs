/*
 * Wraps a bezel configuration for a list view and keeps an on/off switch in step with its duty
 * cycle. Turning the switch off zeroes the duty cycle, and turning it on from zero sets it to 100.
 * Writing a zero duty cycle turns the switch off, and each change raises PropertyChanged for the
 * properties it touched. FlashInterval passes straight through to the configuration, and FromList
 * builds one item per configuration.
 */
using ZenvoVo.Core;
using ZenvoVo.Reliance.Configuration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Reliance.NET.UI.Views {
    public class BezelListItem : INotifyPropertyChanged {
        private BezelConfiguration _mBezel;
        private Boolean _mIsOn;

        public BezelListItem()
            : this(new BezelConfiguration()) {
        }

        public BezelListItem(BezelConfiguration bezel) {
            // A null configuration is replaced by a default one, and the switch starts on exactly
            // when the duty cycle is nonzero.
            this._mBezel = bezel ?? new BezelConfiguration();
            this._mIsOn = this._mBezel.DutyCycle != 0;
        }

        public Boolean IsOn {
            get {
                return this._mIsOn;
            }
            set {
                this._mIsOn = value;
                // Example: switching on an item whose duty cycle is 0 stores 100 and raises
                // DutyCycle before IsOn; switching on with 40 leaves 40 unchanged.
                if (!value && this.DutyCycle > 0) {
                    this._mBezel.DutyCycle = 0;
                    this.NotifyPropertyChanged("DutyCycle");
                } else if (value && this.DutyCycle == 0) {
                    this._mBezel.DutyCycle = 100;
                    this.NotifyPropertyChanged("DutyCycle");
                }

                this.NotifyPropertyChanged("IsOn");
            }
        }

        public Byte DutyCycle {
            get {
                return this._mBezel.DutyCycle;
            }
            set {
                this._mBezel.DutyCycle = value;
                if (value == 0 && this.IsOn) {
                    this._mIsOn = false;
                    this.NotifyPropertyChanged("IsOn");
                }

                this.NotifyPropertyChanged("DutyCycle");
            }
        }

        public UInt32 FlashInterval {
            get {
                return this._mBezel.FlashInterval;
            }
            set {
                this._mBezel.FlashInterval = value;
                this.NotifyPropertyChanged("FlashInterval");
            }
        }

        public String LabelText {
            get {
                return this._mBezel.BezelMode.GetEnumName();
            }
            set {
            }
        }

        public BezelConfiguration Bezel {
            get {
                return this._mBezel;
            }
            private set {
                this._mBezel = value;
            }
        }

        /// <summary>
        /// Builds the whole list at once; null entries get default configurations through the
        /// constructor.
        /// </summary>
        public static IList<BezelListItem> FromList(IEnumerable<BezelConfiguration> bezels) {
            return bezels.Select(config => {
                return new BezelListItem(config);
            }).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

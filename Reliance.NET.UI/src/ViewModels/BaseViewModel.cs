/*
 * Base class for view models that raise PropertyChanged. SetProperty compares the new value with
 * the stored one using the type's default equality comparer. An unchanged value causes no event. A
 * changed value is stored first, then the optional callback runs, then the notification is raised.
 * IsBusy uses this path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Reliance.NET.UI.ViewModels
{
    public class BaseViewModel : IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isBusy;

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value)) { return false; }
            backingStore = value;
            // The callback runs before the event, so handlers already see any state the callback
            // updates.
            onChanged?.Invoke();
            NotifyPropertyChanged(propertyName);
            return true;
        }

        public bool IsBusy { get => this._isBusy; set { this.SetProperty(ref this._isBusy, value); } }
        public void Dispose()
        {
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}

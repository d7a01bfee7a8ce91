/*
 * Keeps the attached MahApps DateTimePicker showing the local time by overwriting its selected
 * value every second until the behavior detaches.
 */
using System;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using Microsoft.Xaml.Behaviors;

namespace Reliance.NET.UI.Behaviors
{
    class DateTimeNowBehavior : Behavior<DateTimePicker>
    {
        private DispatcherTimer _dispatcherTimer;

        protected override void OnAttached()
        {
            base.OnAttached();

            // This constructor overload starts the timer at once, and it ticks on the current
            // thread's dispatcher.
            _dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.DataBind, (sender, args) => 
            {
                AssociatedObject.SelectedDateTime = DateTime.Now;
            },  Dispatcher.CurrentDispatcher);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            _dispatcherTimer.Stop();
        }
    }
    
}

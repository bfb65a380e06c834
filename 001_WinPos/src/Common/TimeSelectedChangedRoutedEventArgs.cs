using System;
using System.Windows;

namespace WinPos.Common
{
    /// <summary>
    /// Raised by TimePicker when its selected time changes; either value is null when no time is
    /// chosen.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, DateTime? oldValue, DateTime? newValue)
            : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public DateTime? OldValue { get; private set; }

        public DateTime? NewValue { get; private set; }
    }
}

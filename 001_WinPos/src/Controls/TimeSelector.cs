/*
 * Declares the delegate signature for handlers of time-selection change events.
 */
using System.Windows;
using System.Windows.Controls;
using WinPos.Common;

namespace WinPos.Controls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}

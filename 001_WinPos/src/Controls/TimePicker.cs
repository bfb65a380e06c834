/*
 * Picks a time of day with two combo boxes, hours 00–23 and minutes 00–59, whose item index equals
 * the value. A choice in either box writes SelectedTime. A change of SelectedTime, from the user
 * or a binding, sets both boxes back and raises the bubbling TimeSelectedChanged event. The
 * showing flag stops the boxes' own SelectionChanged from writing SelectedTime again while they
 * are being set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WinPos.Common;

namespace WinPos.Controls
{
    /// <summary>
    /// Picks a time of day with an hour and a minute list. Picking keeps the date of the time
    /// already selected (today's when none), so only the time of day changes.
    /// </summary>
    public class TimePicker : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a picked time flows back to the bound source without
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedTimeChanged));

        public static readonly RoutedEvent TimeSelectedChangedEvent = EventManager.RegisterRoutedEvent(
            "TimeSelectedChanged", RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        private readonly ComboBox hours = new ComboBox { MinWidth = 50 };
        private readonly ComboBox minutes = new ComboBox { MinWidth = 50 };
        /// <summary>
        /// True only while OnSelectedTimeChanged sets the boxes.
        /// </summary>
        private bool showing;

        public TimePicker()
        {
            for (int i = 0; i < 24; i++)
                hours.Items.Add(i.ToString("00"));
            for (int i = 0; i < 60; i++)
                minutes.Items.Add(i.ToString("00"));
            hours.SelectionChanged += OnPartSelected;
            minutes.SelectionChanged += OnPartSelected;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(hours);
            panel.Children.Add(new TextBlock { Text = " : ", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(minutes);
            Content = panel;
        }

        public DateTime? SelectedTime
        {
            get { return (DateTime?)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event TimeSelectedChangedEventHandler TimeSelectedChanged
        {
            add { AddHandler(TimeSelectedChangedEvent, value); }
            remove { RemoveHandler(TimeSelectedChangedEvent, value); }
        }

        private void OnPartSelected(object sender, SelectionChangedEventArgs e)
        {
            if (showing)
                return;
            // A part not chosen yet counts as 00.
            var date = (SelectedTime ?? DateTime.Today).Date;
            // Example: hour index 14 with no minute chosen yields the current value's date at
            // 14:00, or today at 14:00 when there was no value. Seconds of the old value are
            // dropped.
            SelectedTime = date.AddHours(Math.Max(hours.SelectedIndex, 0)).AddMinutes(Math.Max(minutes.SelectedIndex, 0));
        }

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            var time = (DateTime?)e.NewValue;
            picker.showing = true;
            // A null time clears both boxes with index -1. Setting the indexes fires
            // OnPartSelected, which returns at once because showing is set.
            picker.hours.SelectedIndex = time.HasValue ? time.Value.Hour : -1;
            picker.minutes.SelectedIndex = time.HasValue ? time.Value.Minute : -1;
            picker.showing = false;
            // WPF calls this callback only when the value actually changes, so choosing the same
            // hour again raises no event.
            picker.RaiseEvent(new TimeSelectedChangedRoutedEventArgs(TimeSelectedChangedEvent, (DateTime?)e.OldValue, time));
        }
    }
}

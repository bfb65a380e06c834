/*
 * Exercises the schedule settings view model by driving its commands and event handlers and
 * checking what it raises and exposes. The Apply helper subscribes to ApplySheduleCommandEvent
 * before executing the command, so each test reads the arguments the command raised. The tests
 * cover the arguments for a schedule switched on, changed or switched off, when the apply command
 * may run, and how session and apply-result notifications change the displayed state.
 */
using System;
using System.Collections.Generic;
using WinPos.Model;
using WinPos.Model.Enum;
using WinPos.ViewModels;
using Xunit;

namespace WinPos.Tests
{
    public class SheduleSettingsViewModelTests
    {
        private static readonly DateTime Time = new DateTime(2024, 5, 1, 23, 30, 0);

        private static SheduleSettingsEventArgs Apply(SheduleSettingsViewModel vm)
        {
            SheduleSettingsEventArgs raised = null;
            // Subscribing before Execute is required because the handler captures the arguments;
            // raised stays null if the command never raises the event.
            vm.ApplySheduleCommandEvent += (s, e) => raised = e;
            vm.ApplySheduleCommand.Execute(null);
            return raised;
        }

        [Fact]
        public void ApplyRaisesTheScheduleSwitchedOnWithItsTime()
        {
            var vm = new SheduleSettingsViewModel(false, null) { UseShedule = true, CloseTime = Time };

            var args = Apply(vm);

            Assert.True(args.UseShedule);
            Assert.Equal(Time, args.CloseTime);
        }

        [Fact]
        public void ApplyRaisesAChangedTimeAndNoTimeWhenSwitchedOff()
        {
            var changed = new SheduleSettingsViewModel(true, Time) { CloseTime = Time.AddHours(-1) };
            // Starts switched on with a time and is then turned off, so the null CloseTime shows
            // the time is dropped rather than passed on.
            var off = new SheduleSettingsViewModel(true, Time) { UseShedule = false };

            Assert.Equal(Time.AddHours(-1), Apply(changed).CloseTime);
            var args = Apply(off);
            Assert.False(args.UseShedule);
            Assert.Null(args.CloseTime);
        }

        [Fact]
        public void ApplyNeedsATimeOnlyWhenSwitchedOn()
        {
            var vm = new SheduleSettingsViewModel(false, null);
            Assert.True(vm.ApplySheduleCommand.CanExecute(null));

            // The model was built off with no time, so switching on without setting CloseTime
            // leaves nothing to apply and blocks the command.
            vm.UseShedule = true;
            Assert.False(vm.ApplySheduleCommand.CanExecute(null));
        }

        [Fact]
        public void ShowsTheSessionStateFromThePrinterAndClosesOnlyAnOpenShift()
        {
            var vm = new SheduleSettingsViewModel(false, null) { SessionStatus = KkmSessionStatus.Opened };
            var changed = new List<string>();
            // Subscribed after the initializer set Opened, so only changes caused by the session
            // handler are recorded.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            var closeRaised = false;
            vm.CloseSessionCommandEvent += (s, e) => closeRaised = true;

            Assert.True(vm.CloseSessionCommand.CanExecute(null));
            vm.CloseSessionCommand.Execute(null);
            Assert.True(closeRaised);

            vm.OnSessionStateChanged(this, new SessionStatusEventArgs { Status = KkmSessionStatus.Closed });

            Assert.Equal(KkmSessionStatus.Closed, vm.SessionStatus);
            Assert.Contains("SessionStatusDescription", changed);
            Assert.Contains("Закрыта", vm.SessionStatusDescription);
            Assert.False(vm.CloseSessionCommand.CanExecute(null));
        }

        [Fact]
        public void ShowsWhetherTheScheduleWasApplied()
        {
            var vm = new SheduleSettingsViewModel(true, Time);

            vm.OnSettingsAppliedEvent(this, new SettingsAppliedArgs { Success = true });
            var applied = vm.AppliedResult;
            // AppliedResult is read before this call because the second notification overwrites
            // the first result.
            vm.OnSettingsAppliedEvent(this, new SettingsAppliedArgs { Success = false });

            Assert.Equal("Настройки применены", applied);
            Assert.Equal("Не удалось применить настройки", vm.AppliedResult);
        }
    }
}

/*
 * Runs CustomTimer on real time, with a semaphore counting its ticks, and calls MathUtil and
 * RelayCommand directly with edge-case inputs.
 */
using System.Threading;
using WinPos.Helpers;
using Xunit;

namespace WinPos.Tests
{
    /// <summary>
    /// The queue's timer, the number helper and the command class that the views bind to.
    /// </summary>
    public class HelpersTests
    {
        [Fact]
        public void TimerKeepsTickingAfterItsIntervalChanges()
        {
            using (var ticked = new SemaphoreSlim(0))
            using (var timer = new CustomTimer(1))
            {
                // Each tick releases the semaphore once, so two successful waits prove two
                // separate ticks.
                timer.TimerExpired += (s, e) => ticked.Release();
                timer.Start();
                // The interval changes while the timer is running, and the timer must keep ticking
                // and stay started.
                timer.ChangeInterval(1);

                Assert.True(ticked.Wait(5000));
                Assert.True(ticked.Wait(5000));
                Assert.True(timer.IsStarted);
            }
        }

        [Fact]
        public void DecrementStopsAtThePositiveMinimum()
        {
            // Both calls leave the number where it was: "5" with 5 gives 5, and "0" with -3 gives
            // 0 rather than going negative.
            Assert.Equal(5, MathUtil.IncrementDecrementNumber("5", 5, 10, false));
            Assert.Equal(0, MathUtil.IncrementDecrementNumber("0", -3, 10, false));
        }

        [Fact]
        public void CommandWithoutAnActionNeitherOffersNorFailsToRun()
        {
            // Built from an object alone, with no action to run.
            var command = new RelayCommand(new object());

            Assert.False(command.CanExecute(null));
            // Execute must simply return, and the test fails if it throws.
            command.Execute(null);
        }
    }
}

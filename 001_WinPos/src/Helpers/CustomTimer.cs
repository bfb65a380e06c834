/*
 * Wraps a repeating System.Timers.Timer whose interval is given in seconds. Each time it elapses,
 * it sets the expired flag and raises TimerExpired. Elapsed fires on a thread-pool thread, so
 * handlers do not run on the UI thread. Interval changes are queued and take effect at the next
 * elapse.
 */
using System;
using System.Timers;

namespace WinPos.Helpers
{
    public class CustomTimer : IDisposable
    {
        private readonly Timer timer;
        private bool expired;
        private bool isStarted;
        private int? pendingIntervalValue;

        public event EventHandler TimerExpired;

        public CustomTimer(int interval)
        {
            // Seconds become milliseconds, e.g. 5 gives 5000. A value of 0 or less makes the
            // Interval setter throw ArgumentException.
            timer = new Timer { Interval = interval * 1000 };
            timer.Elapsed += OnInternalTimerElapsed;
        }

        public void ChangeInterval(int timeout)
        {
            // Only queued: a timer running at 5 s that gets ChangeInterval(10) still fires at 5 s,
            // then every 10 s.
            pendingIntervalValue = timeout * 1000;
        }

        public bool IsExpired => expired;

        public bool IsStarted => isStarted;

        public void Start()
        {
            expired = false;
            isStarted = true;
            // Stopping first makes Start restart the countdown from the full interval.
            timer.Stop();
            timer.Start();
        }

        public void Stop()
        {
            // Stop counts as expiry, so IsExpired is true after it.
            expired = true;
            isStarted = false;
            timer.Stop();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }

        private void OnInternalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (pendingIntervalValue != null)
            {
                // The timer is stopped to take the new interval and, unless Stop was called, started
                // again, so it keeps repeating with it.
                timer.Stop();
                timer.Interval = pendingIntervalValue.Value;
                pendingIntervalValue = null;
                if (isStarted) timer.Start();
            }
            expired = true;
            // Handlers receive null instead of an EventArgs instance.
            TimerExpired?.Invoke(this, null);
        }
    }
}

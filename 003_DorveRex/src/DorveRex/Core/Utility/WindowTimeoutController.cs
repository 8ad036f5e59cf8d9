using System;
using System.Collections.Generic;

namespace DorveRex.Core.Utility
{
    /// <summary>
    /// The windows opened over the display's root screen, newest last, each with its Timeout. The
    /// newest window closes (its CloseAction runs) once it has had no user interaction for its
    /// CloseTimeout; a timeout that prevents expiration (forceTill) closes at its fixed time
    /// whatever the user does, and a zero CloseTimeout never closes by itself. Expiring a window
    /// only forgets its timeout: the caller has closed, or closes, the window itself.
    /// </summary>
    public class WindowTimeoutController
    {
        public static WindowTimeoutController Current { get; } = new WindowTimeoutController();

        class Window
        {
            public Timeout Timeout;
            public DateTime Start;
            public DateTime? ExpireTime => Timeout.CloseTimeout > TimeSpan.Zero ? Start + Timeout.CloseTimeout : (DateTime?)null;
        }

        readonly List<Window> windows = new List<Window>();
        readonly object sync = new object();
        ITimer timer;

        private WindowTimeoutController()
        {
        }

        /// <summary>
        /// The countdown starts at the timeout's ShowUpTime when it has one, else now.
        /// </summary>
        public void AddTimeout(Timeout timeout)
        {
            ITimer newTimer;
            lock (sync)
            {
                windows.Add(new Window { Timeout = timeout, Start = timeout.ShowUpTime ?? DateTime.Now });
                if (timer != null)
                    return;
                timer = newTimer = new Timer();
            }
            newTimer.StartTimer(TimeSpan.FromSeconds(1), Tick);
        }

        public bool IsEmpty()
        {
            lock (sync)
                return windows.Count == 0;
        }

        /// <summary>
        /// When the user last touched the display; null before the first touch.
        /// </summary>
        public DateTime? LastUserInteraction { get; private set; }

        /// <summary>
        /// Notes the touch and starts the newest window's countdown again, unless its time is fixed.
        /// </summary>
        public void NoteUserInteraction()
        {
            lock (sync)
            {
                LastUserInteraction = DateTime.Now;
                if (windows.Count > 0 && !windows[windows.Count - 1].Timeout.PreventExpiration)
                    windows[windows.Count - 1].Start = DateTime.Now;
            }
        }

        /// <summary>
        /// Null when no window is open or the newest one has no timeout.
        /// </summary>
        public DateTime? GetTopWindowExpireTime()
        {
            lock (sync)
                return windows.Count > 0 ? windows[windows.Count - 1].ExpireTime : null;
        }

        public void ExpireLatest()
        {
            lock (sync)
                if (windows.Count > 0)
                    windows.RemoveAt(windows.Count - 1);
        }

        public void ExpireAll()
        {
            lock (sync)
                windows.Clear();
        }

        /// <summary>
        /// Forgets the given timeout when it is the newest one; with forceExpire also when
        /// timeouts were added after it, which are forgotten with it.
        /// </summary>
        public void ExpireTill(Timeout timeout, bool forceExpire = false)
        {
            lock (sync)
            {
                int index = windows.FindIndex(w => w.Timeout == timeout);
                if (index >= 0 && (forceExpire || index == windows.Count - 1))
                    windows.RemoveRange(index, windows.Count - index);
            }
        }

        /// <summary>
        /// Closes the newest window now, as its timeout would (the back button).
        /// </summary>
        public void CloseTop()
        {
            Window top;
            lock (sync)
            {
                if (windows.Count == 0)
                    return;
                top = windows[windows.Count - 1];
                windows.RemoveAt(windows.Count - 1);
            }
            top.Timeout.CloseAction?.Invoke();
        }

        /// <summary>
        /// Runs on the platform timer (main thread) while windows are open.
        /// </summary>
        bool Tick()
        {
            Window expired = null;
            lock (sync)
            {
                if (windows.Count == 0)
                {
                    timer = null;
                    return false;
                }
                var top = windows[windows.Count - 1];
                if (top.ExpireTime <= DateTime.Now)
                {
                    windows.RemoveAt(windows.Count - 1);
                    expired = top;
                }
            }
            expired?.Timeout.CloseAction?.Invoke();
            return true;
        }
    }
}

/*
 * Wraps a System.Threading.Timer as a one-shot timer that raises Callback on a pool thread
 * ElpaseTime milliseconds after Start and, while AutoRise is set, re-arms itself after each
 * callback returns. A single lock guards the timer and the AutoRise flag, so Start, Stop, Dispose
 * and the callback's re-arm do not interleave.
 */
using System;
using System.Threading;

namespace ElteVex
{
    /// <summary>
    /// Timer jednorazowy wywołujący zdarzenie Callback.
    /// Przy AutoRise=true uruchamia się ponownie po każdym wywołaniu.
    /// </summary>
    public sealed class NomTimer : IDisposable
    {
        public event EventHandler Callback;
        public int ElpaseTime { get; private set; }

        readonly object _nomTimerLocker = new object();

        public bool AutoRise
        {
            get
            {
                lock (_nomTimerLocker)
                {
                    return _autoRise;
                }
            }
            set
            {
                lock (_nomTimerLocker)
                {
                    this._autoRise = value;
                }
            }
        }

        Timer _timer;
        bool _autoRise = false;

        public NomTimer(int elpaseTime)
        {
            ElpaseTime = elpaseTime;
        }

        public void Dispose()
        {
            lock (_nomTimerLocker)
            {
                _autoRise = false;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void Start()
        {
            Stop();

            lock (_nomTimerLocker)
            {
                if (_timer == null)
                {
                    // A period of -1 disables periodic firing, so each Start schedules exactly one
                    // tick; the timer is created once and reused through Change after that.
                    _timer = new Timer(TimerCallBack, this, this.ElpaseTime, -1);
                }
                else
                {
                    _timer.Change(ElpaseTime, -1);
                }
            }
        }
        public void Stop()
        {
            lock (_nomTimerLocker)
            {
                if (_timer != null)
                {
                    // Change(-1, -1) cancels the pending tick but keeps the timer for a later
                    // Start.
                    _timer.Change(-1, -1);
                }
            }

        }

        void TimerCallBack(object state)
        {
            try
            {
                this.Callback?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Debugging.Logger.WriteLine(ex.ToString());
            }

            lock (_nomTimerLocker)
            {
                // Re-arming after the handler returns makes the next tick count from the end of
                // the callback, so ticks never overlap; Start takes the same lock again, which
                // Monitor allows on the same thread. Dispose clears _autoRise first, so a callback
                // already running does not re-arm.
                if (_autoRise)
                {
                    Start();
                }
            }
        }
    }
}

/*
 * Keeps the current session date separately for the gpw and world markets. SetDate reports whether
 * the stored date changed, so callers can react to a new session. Clear resets both dates.
 */
using System;

namespace RSQLClient
{
    class SessionData
    {
        private DateTime? _gpwSessionDate;
        private DateTime? _worldSessionDate;

        public DateTime? GpwSessionDate
        {
            get
            {
                return _gpwSessionDate;
            }
        }

        public DateTime? WorldSessionDate
        {
            get
            {
                return _worldSessionDate;
            }
        }

        /// <summary>
        /// Returns true on the first date after a Clear and whenever the date differs. It returns
        /// false when the same date is set again.
        /// </summary>
        public bool SetDate(DateTime newDate, bool gpwMarket)
        {
            if (gpwMarket)
            {
                return ChangeSession(ref newDate, ref _gpwSessionDate);
            }
            else
            {
                return ChangeSession(ref newDate, ref _worldSessionDate);
            }
        }

        private bool ChangeSession(ref DateTime newDate, ref DateTime? sessionDate)
        {
            if (!sessionDate.HasValue)
            {
                sessionDate = newDate;
                return true;
            }
            else
            {
                // Full DateTime equality, so a different time of day on the same day also counts
                // as a change.
                if (sessionDate.Value != newDate)
                {
                    sessionDate = newDate;
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            _worldSessionDate = null;
            _gpwSessionDate = null;
        }

        public DateTime? GetSessionDate(bool gpw)
        {
            if (gpw)
            {
                return _gpwSessionDate;
            }

            return _worldSessionDate;
        }
    }
}

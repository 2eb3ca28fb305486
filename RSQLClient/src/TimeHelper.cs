/*
 * Provides a helper that keeps a sequence of times strictly increasing by pushing a time to 1 ms
 * after the previous one when needed.
 */
using System;

namespace RSQLClient
{
    static class TimeHelper
    {
        /// <summary>
        /// Jeśli lastTime nie jest wcześniejszy niż timeToCheck, to timeToCheck jest przesuwany na milisekundę później niż lastTime
        /// </summary>
        /// <param name="lastTime">Ostatnio otrzymanay czas</param>
        /// <returns>true przesunięto lub false nie przesuwano</returns>
        internal static bool ShiftTimeIfNeed(DateTime lastTime, ref DateTime timeToCheck)
        {
            // Equal times also count. Example: last 12:00:00.000 and check 12:00:00.000 gives
            // 12:00:00.001; a check of 12:00:01 stays unchanged and returns false.
            if (lastTime >= timeToCheck)
            {
                timeToCheck = lastTime.AddMilliseconds(1);
                return true;
            }
            return false;
        }
    }
}

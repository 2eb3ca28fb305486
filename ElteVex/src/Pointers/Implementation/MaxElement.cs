/*
 * Keeps the largest value in an index window of a double list, along with how many times that
 * value occurs there, so later calls can update it without rescanning. GetValue compares the
 * requested bounds with the stored ones and picks one of three paths: a full scan, a revision of
 * the window's last element, or a one-step slide. Because the count is kept, a value that leaves
 * the window or is replaced lowers the maximum only once no copy of it remains; at that point a
 * full scan runs.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    internal class MaxElement : MinMaxElement
    {
        public MaxElement()
        {
            this.Reset();
        }

        /// <summary>
        /// Scans a_start..a_end inclusive, resetting the count on a larger value and adding to it
        /// on an equal one; 3, 5, 5, 2 gives maximum 5 and count 2. It also stores the last value
        /// and both bounds, which the incremental paths compare against.
        /// </summary>
        protected override void CalculateFirst(int a_start, int a_end)
        {
            if (a_end < a_start)
            {
                throw new ArgumentException("MaxElement exception! Index hotchpotch.");
            }

            m_MaxValue = m_series[a_start];
            m_MaxValueCount = 1;

            for (int i = a_start + 1; i <= a_end; i++)
            {
                if (m_series[i] >= m_MaxValue)
                {
                    if (m_series[i] == m_MaxValue) m_MaxValueCount++;
                    else m_MaxValueCount = 1;

                    m_MaxValue = m_series[i];
                }
            }

            m_PrevLastInputValue = m_series[a_end];
            m_lastStartIndex = a_start;
            m_lastEndIndex = a_end;
        }

        /// <summary>
        /// Handles an in-place change of the last element: the old last value leaves the count
        /// first, then the new one enters. For example, in window 2, 7 with the 7 changed to 4, the
        /// count drops to 0, so the rescan returns 4.
        /// </summary>
        protected override void CalculateAfterUpdate(int a_start, int a_end)
        {
            if (m_lastStartIndex != a_start)
            {
                throw new ArgumentException("MaxElement exception! Index hotchpotch 2.");
            }

            if (m_PrevLastInputValue == m_MaxValue)
            {
                m_MaxValueCount--;
            }

            if (m_series[a_end] >= m_MaxValue)
            {
                if (m_series[a_end] == m_MaxValue) m_MaxValueCount++;
                else m_MaxValueCount = 1;

                m_MaxValue = m_series[a_end];
            }

            if (m_MaxValueCount == 0)
            {
                CalculateFirst(a_start, a_end);
                return;
            }

            m_PrevLastInputValue = m_series[a_end];
        }


        /// <summary>
        /// Requires both bounds to move up by exactly one. m_lastStartIndex still names the element
        /// leaving the window, because GetValue stores the new bounds only after this returns.
        /// </summary>
        protected override void CalculateLast(int a_start, int a_end)
        {
            if ((a_end != m_lastEndIndex + 1) || (a_start != m_lastStartIndex + 1))
            {
                throw new ArgumentException("MaxElement exception! Index hotchpotch 3.");
            }

            m_PrevLastInputValue = m_series[a_end];

            // A strictly larger newcomer becomes the sole maximum; the leaving element was no
            // larger than the old maximum, so it needs no check.
            if (m_series[a_end] > m_MaxValue)
            {
                m_MaxValueCount = 1;
                m_MaxValue = m_series[a_end];
                return;
            }


            if (m_series[m_lastStartIndex] == m_MaxValue)
            {
                m_MaxValueCount--;
            }

            if (m_series[a_end] == m_MaxValue)
            {
                m_MaxValueCount++;
            }

            if (m_MaxValueCount > 0)
            {
                return;
            }
            CalculateFirst(a_start, a_end);
        }

        public override double GetValue(List<double> a_series, int a_start, int a_end)
        {
            m_series = a_series;

            if (m_lastStartIndex == -1)
            {
                CalculateFirst(a_start, a_end);
                return m_MaxValue;
            }

            if (a_end == m_lastEndIndex)
            {
                CalculateAfterUpdate(a_start, a_end);
                return m_MaxValue;
            }

            CalculateLast(a_start, a_end);
            m_lastStartIndex = a_start;
            m_lastEndIndex = a_end;

            return m_MaxValue;
        }
    }
}

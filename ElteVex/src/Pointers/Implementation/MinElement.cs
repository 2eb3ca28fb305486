/*
 * Does the same windowed tracking as the maximum tracker, with every comparison reversed. It keeps
 * the smallest value in an index window of a double list and the number of times it occurs.
 * GetValue uses the stored bounds to choose a full scan, a revision of the last element or a
 * one-step slide.
 */
using System;
using System.Collections.Generic;



namespace ElteVex.Pointers.Implementation
{
    class MinElement : MinMaxElement
    {
        /// <summary>
        /// Throws when the window is reversed. For 4, 1, 1, 6 the scan ends with minimum 1 and
        /// count 2; it also stores the last value and both bounds for the incremental paths.
        /// </summary>
        protected override void  CalculateFirst(int a_start, int a_end)
        {
            if (a_end < a_start)
            {
                throw new ArgumentException("MinElement exception! Index hotchpotch 2.");
            }

            m_MinValue = m_series[a_start];
            m_MinValueCount = 1;
            for (int i = a_start + 1; i <= a_end; i++)
            {
                if (m_series[i] <= m_MinValue)
                {
                    if (m_series[i] == m_MinValue)
                    {
                        m_MinValueCount++;
                    }
                    else
                    {
                        m_MinValueCount = 1;
                    }
                    m_MinValue = m_series[i];
                }
            }

            m_PrevLastInputValue = m_series[a_end];
            m_lastStartIndex = a_start;
            m_lastEndIndex = a_end;
        }

        /// <summary>
        /// The start must be unchanged. The previous last value is subtracted from the count before
        /// the replacement is counted; a count of 0 means the old minimum survived only at the
        /// replaced slot, so a rescan follows.
        /// </summary>
        protected override void CalculateAfterUpdate(int a_start, int a_end)
        {
            if (m_lastStartIndex != a_start)
            {
                throw new ArgumentException("MinElement exception! Index hotchpotch 2.");
            }

            if (m_PrevLastInputValue == m_MinValue)
            {
                m_MinValueCount--;
            }

            if (m_series[a_end] <= m_MinValue)
            {
                if (m_series[a_end] == m_MinValue) m_MinValueCount++;
                else m_MinValueCount = 1;
                
                m_MinValue = m_series[a_end];
            }

            if (m_MinValueCount == 0)
            {
                CalculateFirst(a_start, a_end);
                return;
            }

            m_PrevLastInputValue = m_series[a_end];
        }


        protected override void CalculateLast(int a_start, int a_end)
        {
            if ((a_end != m_lastEndIndex + 1) || (a_start != m_lastStartIndex + 1))
            {
                throw new ArgumentException("MinElement exception! Index hotchpotch 3.");
            }
            m_PrevLastInputValue = m_series[a_end];

            // A strictly smaller newcomer becomes the sole minimum; the element leaving the window
            // was no smaller than the old minimum, so it needs no check.
            if (m_series[a_end] < m_MinValue)
            {
                m_MinValueCount = 1;
                m_MinValue = m_series[a_end];
                return;
            }

            // m_lastStartIndex is still the old start here, which is the element that just left
            // the window, because GetValue updates the bounds only after this call.
            if (m_series[m_lastStartIndex] == m_MinValue)
            {
                m_MinValueCount--;
            }

            if (m_series[a_end] == m_MinValue)
            {
                m_MinValueCount++;
            }
            if (m_MinValueCount > 0)
            {
                return;
            }

            // m_MinValue is not founded.
            CalculateFirst(a_start, a_end);
        }

        public override double GetValue( List<double> a_series, int a_start, int a_end)
        {
            m_series = a_series;
            
            // first calculation
            if (m_lastStartIndex == -1)
            {
                CalculateFirst(a_start, a_end);
                return m_MinValue;
            }

            // An unchanged end means the last element was revised rather than a new one appended.
            if (a_end == m_lastEndIndex)
            {
                CalculateAfterUpdate(a_start, a_end);
                return m_MinValue;
            }

            CalculateLast(a_start, a_end);
            m_lastStartIndex = a_start;
            m_lastEndIndex = a_end;

            return m_MinValue;
        }
    }
}

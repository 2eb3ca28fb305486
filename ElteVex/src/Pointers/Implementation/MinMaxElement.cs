/*
 * Abstract base that caches state for a min or max over an index range of a list of doubles: last
 * range bounds, series reference, current extremes with their counts, and a previous input value.
 * Subclasses implement GetValue and three hooks for a first pass, a last-element update, and a
 * shifted window.
 */
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    abstract class MinMaxElement
    {
        /// <summary>
        /// Bounds of the previously computed range; -1 after Reset means none yet.
        /// </summary>
        protected int m_lastStartIndex;
        protected int m_lastEndIndex;
        protected List<double> m_series;
        protected double m_MaxValue;
        protected int m_MaxValueCount;
        protected double m_MinValue;
        protected int m_MinValueCount;

        protected double m_PrevLastInputValue;

        /**
         * First calculation
         * */
        protected abstract void CalculateFirst(int a_start, int a_end);

        /**
         * Calculation after updating only the last element
         * */
        protected abstract void CalculateAfterUpdate(int a_start, int a_end);

        /**
         * Calculation after elements are removed on the left and added on the right
         * */
        protected abstract void CalculateLast(int a_start, int a_end);

        public abstract double GetValue(List<double> a_series, int a_start, int a_end);

        //-------------------------------------------------------------
        public MinMaxElement()
        {
            Reset();
        }

        /// <summary>
        /// Marks the cache empty so the next call starts over.
        /// </summary>
        public void Reset()
        {
            m_lastStartIndex = -1;
            m_lastEndIndex = -1;
            m_MaxValue = 0;
            m_PrevLastInputValue = 0;
            m_MaxValueCount = 0;
            m_series = null;
        }
    }
}

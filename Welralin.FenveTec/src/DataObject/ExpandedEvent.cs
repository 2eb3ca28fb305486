using System;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// This class is an event arguments informing about <see cref="PapItem"/> state.
    /// </summary>
    public class ExpandedEvent : EventArgs
    {
        /// <summary>
        /// True if item is displayed completly, false if Pap item displays just a part of text.
        /// </summary>
        public bool Expanded { get; private set; }
        public ExpandedEvent(bool expanded)
        {
            Expanded = expanded;
        }
    }
}

/*
 * Defines char-backed enumeration wrappers for PAP item kinds and search columns. Each enum value
 * is its one-character code, and an implicit conversion wraps a raw enum value in a new instance.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
    public class PapType : EnumerationChar<PapType, PapType.PapTypeValue>
    {
        static public implicit operator PapType(PapTypeValue someValue)
        {
            return new PapType { _value = someValue };
        }

        public enum PapTypeValue
        {
            Unknow = -1,
            Message = 'M',
            News = 'N',
            Report = 'R',
        }
    }

    public class NorsavanSearchColumn : EnumerationChar<NorsavanSearchColumn, NorsavanSearchColumn.NorsavanSearchColumnValue>
    {
        static public implicit operator NorsavanSearchColumn(NorsavanSearchColumnValue someValue)
        {
            return new NorsavanSearchColumn { _value = someValue };
        }

        public enum NorsavanSearchColumnValue
        {
            /// <summary>
            /// -1 cannot equal any character code, since those are zero or more.
            /// </summary>
            Unknow = -1,
            TitleAndDescription = 'A',
            Description = 'D',
            Title = 'T',
        }
    }
}

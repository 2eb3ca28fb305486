/*
 * Wraps PointerTypeValue in an enumeration class and maps each value to a localized display name.
 * The implicit conversion lets a PointerTypeValue be used wherever a PointerType is expected. The
 * static properties rely on it, so each read of one of them yields a new instance. Label looks up
 * the short name in AppDictionary under a key such as ":RSI", and can add the full name from
 * ":RSIfullName" in parentheses.
 */
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

#nullable disable warnings

namespace ElteVex.Pointers
{
    public class PointerType : EnumerationType<PointerType, PointerType.PointerTypeValue>
    {
        /// <summary>
        /// The value is stored without checking that it names a member;
        /// PointerDescription.Deserialize passes stored numbers through this conversion.
        /// </summary>
        public static implicit operator PointerType( PointerTypeValue someValue )
        {
            return new PointerType { _value = someValue };
        }

        /// <summary>
        /// None has no label, so a description of this type needs a name set by UpdateName to pass
        /// Valid.
        /// </summary>
        public static PointerType None => PointerTypeValue.None;
        public static PointerType SAR => PointerTypeValue.SAR;
        public static PointerType BollingerBands => PointerTypeValue.BBANDS;
        public static PointerType MACD => PointerTypeValue.MACD;
        /// <summary>
        /// STOCH maps to STOCHBASE, whose label comes from the ":STOCHF" keys.
        /// </summary>
        public static PointerType STOCH => PointerTypeValue.STOCHBASE;
        // Colour-table keys of the six moving-average slots: colours 1..3 for the SMA slots and,
        // in the same order, for the EMA slots.
        public static PointerType EMA => PointerTypeValue.MA1SMA;
        public static PointerType SMA => PointerTypeValue.MA2SMA;
        public static PointerType WMA => PointerTypeValue.MA3SMA;
        public static PointerType VIDYA => PointerTypeValue.MA1EMA;
        public static PointerType MAMA => PointerTypeValue.MA2EMA;
        public static PointerType FAMA => PointerTypeValue.MA3EMA;

        /// <summary>
        /// Example: MA2EMA with withDesc true gives the entry for ":EMA" followed by a space and
        /// the entry for ":EMAfullName" in parentheses; with withDesc false it gives only the
        /// ":EMA" entry.
        /// </summary>
        public string Label(bool withDesc = false)
        {
            switch (Value)
            {
                // All three SMA slots and plain SMA read the same ":SMA" keys, so their labels are
                // identical.
                case PointerTypeValue.MA1SMA:
                    return AppDictionary.Instance[":SMA"] + (withDesc ? " ("+ AppDictionary.Instance[":SMAfullName"] + ")" : "");

                case PointerTypeValue.MA2SMA:
                    return AppDictionary.Instance[":SMA"] + (withDesc ? " (" + AppDictionary.Instance[":SMAfullName"] + ")" : "");

                case PointerTypeValue.MA3SMA:
                    return AppDictionary.Instance[":SMA"] + (withDesc ? " (" + AppDictionary.Instance[":SMAfullName"] + ")" : "");

                // The three EMA slots and plain EMA likewise share the ":EMA" keys.
                case PointerTypeValue.MA1EMA:
                    return AppDictionary.Instance[":EMA"] + (withDesc ? " (" + AppDictionary.Instance[":EMAfullName"] + ")" : "");

                case PointerTypeValue.MA2EMA:
                    return AppDictionary.Instance[":EMA"] + (withDesc ? " (" + AppDictionary.Instance[":EMAfullName"] + ")" : "");

                case PointerTypeValue.MA3EMA:
                    return AppDictionary.Instance[":EMA"] + (withDesc ? " (" + AppDictionary.Instance[":EMAfullName"] + ")" : "");

                case PointerTypeValue.SMA:
                    return AppDictionary.Instance[":SMA"] + (withDesc ? " (" + AppDictionary.Instance[":SMAfullName"] + ")" : "");

                case PointerTypeValue.EMA:
                    return AppDictionary.Instance[":EMA"] + (withDesc ? " (" + AppDictionary.Instance[":EMAfullName"] + ")" : "");

                case PointerTypeValue.ROC:
                    return AppDictionary.Instance[":ROC"] + (withDesc ? " (" + AppDictionary.Instance[":ROCfullName"] + ")" : "");

                case PointerTypeValue.RSI:
                    return AppDictionary.Instance[":RSI"] + (withDesc ? " (" + AppDictionary.Instance[":RSIfullName"] + ")" : "");

                case PointerTypeValue.SAR:
                    return AppDictionary.Instance[":SAR"] + (withDesc ? " (" + AppDictionary.Instance[":SARfullName"] + ")" : "");

                case PointerTypeValue.MINUS_DM:
                    return AppDictionary.Instance[":MINUS_DM"] + (withDesc ? " (" + AppDictionary.Instance[":MINUS_DMfullName"] + ")" : "");

                case PointerTypeValue.ULTOSC:
                    return AppDictionary.Instance[":ULTOSC"] + (withDesc ? " (" + AppDictionary.Instance[":ULTOSCfullName"] + ")" : "");

                // STOCHBASE is the only member whose key differs from its own name.
                case PointerTypeValue.STOCHBASE:
                    return AppDictionary.Instance[":STOCHF"] + (withDesc ? " (" + AppDictionary.Instance[":STOCHFfullName"] + ")" : "");

                case PointerTypeValue.STOCHS:
                    return AppDictionary.Instance[":STOCHS"] + (withDesc ? " (" + AppDictionary.Instance[":STOCHSfullName"] + ")" : "");

                case PointerTypeValue.VAR:
                    return AppDictionary.Instance[":VAR"] + (withDesc ? " (" + AppDictionary.Instance[":VARfullName"] + ")" : "");

                case PointerTypeValue.STDDEV:
                    return AppDictionary.Instance[":STDDEV"] + (withDesc ? " (" + AppDictionary.Instance[":STDDEVfullName"] + ")" : "");

                case PointerTypeValue.BBANDS:
                    return AppDictionary.Instance[":BBANDS"] + (withDesc ? " (" + AppDictionary.Instance[":BBANDSfullName"] + ")" : "");

                case PointerTypeValue.CCI:
                    return AppDictionary.Instance[":CCI"] + (withDesc ? " (" + AppDictionary.Instance[":CCIfullName"] + ")" : "");

                case PointerTypeValue.MACD:
                    return AppDictionary.Instance[":MACD"] + (withDesc ? " (" + AppDictionary.Instance[":MACDfullName"] + ")" : "");

                case PointerTypeValue.OBV:
                    return AppDictionary.Instance[":OBV"] + (withDesc ? " (" + AppDictionary.Instance[":OBVfullName"] + ")" : "");

                case PointerTypeValue.ADX:
                    return AppDictionary.Instance[":ADX"] + (withDesc ? " (" + AppDictionary.Instance[":ADXfullName"] + ")" : "");

                // Reached for None, for aliases of None, and for any number outside the listed
                // members; PointerDescription.Name is then empty unless a name was set.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Members are numbered from 0 in declaration order, from None as 0 to ADX as 22.
        /// PointerDescription stores the type as this number, so inserting or reordering members
        /// changes how saved descriptions are read back.
        /// </summary>
        public enum PointerTypeValue
        {
            None,
            MA1SMA,
            MA2SMA,
            MA3SMA,
            MA1EMA,
            MA2EMA,
            MA3EMA,
            SMA,
            EMA,
            ROC,
            RSI,
            SAR,
            MINUS_DM,
            ULTOSC,
            STOCHBASE,
            STOCHS,
            VAR,
            STDDEV,
            BBANDS,
            CCI,
            MACD,
            OBV,
            ADX,
            // Other names callers use: the paired moving-average rows of the pointer chooser
            // (SMA variant, EMA variant per slot), and placeholders for "no pointer".
            MeanDirection = MA1SMA,
            /// <summary>
            /// Each alias has the same number as the member it names, so the switch in Label treats
            /// them alike. For example, MeanVelocityDirection takes the MA1EMA case and gets the
            /// ":EMA" label.
            /// </summary>
            MeanVelocityDirection = MA1EMA,
            CMNV = MA2SMA,
            CMNVD = MA2EMA,
            Most_like_velocity = MA3SMA,
            Most_like_velocity_direction = MA3EMA,
            /// <summary>
            /// These three equal None, so Label returns empty text for them.
            /// </summary>
            MeanVelocity = None,
            Unknown = None,
            EMA_originalVersion_BASE = None,
        }
    }
}

/*
 * Pairs a time interval unit with a positive multiplicity and serializes both as XML attributes.
 * Each setter and the constructor recompute a cached hash code, and equality, inequality and
 * hashing all compare only that cached value, so the fields and the cache must change together.
 */
using ElteVex.Enums;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;
using System;

namespace ElteVex.Containers
{
    public struct IntervalData : IXSerializable
    {
        /// <summary>
        /// Stays 0 in a default-constructed struct, where multiplicity is also 0 and IsValid is
        /// false.
        /// </summary>
        private int _hashCode;
        private Interval _interval;
        private UInt16 _multiplicity;

        public static readonly Interval DefaultInterval = Interval.Tick;
        public static readonly UInt16 DefaultMultiplicity = 1;

        public Interval Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                UpdateHashCode();
            }
        }

        public UInt16 Multiplicity
        {
            get { return _multiplicity; }
            set 
            {
                // Rejects 0, so only default(IntervalData) can hold it.
                if(value == 0)
                {
                    throw new ArgumentException("Krotność musi być większa od 0");
                }

                _multiplicity = value;
                UpdateHashCode();
            }
        }

        public bool IsValid { get { return Multiplicity > 0;  } }

        #region IXSerializable

        void IXSerializable.Serialize(XNode node)
        {
            XSerializer serializer = new XSerializer(node);

            serializer.Serialize("Interval", Interval);
            // Written as int and cast back in Deserialize.
            serializer.Serialize("Multiplicity", (int)Multiplicity);
        }

        void IXSerializable.Deserialize(XNode node)
        {
            XSerializer serializer = new XSerializer(node);

            // Goes through the property setters so the cached hash is refreshed. A stored
            // multiplicity of 0 or 65536 becomes 0 after the cast and throws.
            Interval = serializer.Deserialize<Interval>("Interval", Interval.Tick);
            Multiplicity = (UInt16)serializer.Deserialize<int>("Multiplicity", 1);
        }

        #endregion


        public IntervalData(Interval interval, UInt16 multiplicity)
        {
            if(multiplicity == 0)
            {
                throw new ArgumentException("Krotność musi być większa od 0");
            }

            // A struct constructor must assign every field before it can call an instance method
            // such as UpdateHashCode.
            _hashCode = -1;

            _interval = interval;
            _multiplicity = multiplicity;

            UpdateHashCode();
        }

        private void UpdateHashCode()
        {
            // Multiplicity is at most 65535, below 100000, so it never spills into the interval
            // part. For example, an interval cast to 3 with multiplicity 15 gives 300015.
            _hashCode = 100000 * (int)_interval + _multiplicity;
        }

        public bool IsSingleTickInterval()
        {
            return Interval == Interval.Tick && Multiplicity == 1;
        }

        public bool IsDayInterval()
        {
            return Interval == Interval.Day;
        }

        /// <summary>
        /// Unlike IsDayInterval, which accepts any multiplicity, this is true only for exactly one
        /// day.
        /// </summary>
        public bool IsEoDInterval()
        {
            return Interval == Interval.Day && Multiplicity == 1;
        }

        public override string ToString()
        {
            string intervalTypeString = string.Empty;
            switch (Interval)
            {
                case Interval.Tick:
                    intervalTypeString = "Tikowy";
                    break;
                case Interval.Second:
                    intervalTypeString = "Sekundowy";
                    break;
                case Interval.Minute:
                    intervalTypeString = "Minutowy";
                    break;
                case Interval.Hour:
                    intervalTypeString = "Godzinny";
                    break;
                case Interval.Day:
                    intervalTypeString = "Dzienny";
                    break;
                case Interval.Week:
                    intervalTypeString = "Tygodniowy";
                    break;
                case Interval.Month:
                    intervalTypeString = "Miesięczny";
                    break;
                case Interval.Year:
                    intervalTypeString = "Roczny";
                    break;

                // An unlisted interval leaves the name empty, so the result is just a space and
                // the number, as in " 5".
                default:
                    break;
            }

            // Minute with multiplicity 5 gives "Minutowy 5".
            intervalTypeString += string.Format(" {0}", _multiplicity);

            return intervalTypeString;
        }

        public override int GetHashCode()
        {
            return _hashCode.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            // The type check comes before the unboxing cast, so other types or null return false
            // instead of throwing.
            return obj is IntervalData && Equals((IntervalData)obj);
        }

        public bool Equals(IntervalData other)
        {
            return this == other;
        }

        public static bool operator ==(IntervalData x, IntervalData y)
        {
            // Compares cached hashes, which match exactly when both interval and multiplicity
            // match.
            return x._hashCode == y._hashCode;
        }

        public static bool operator !=(IntervalData x, IntervalData y)
        {
            return !(x == y);
        }
    }
}

/*
 * Holds one adjustable numeric setting of a pointer: its current value, inclusive bounds, label,
 * optional named choices and flags for fractional display and hiding. Callers check the value with
 * Validate, render it with FormatValue, deep-copy it with Clone and persist the scalar fields
 * through the XSerializer-based IXSerializable members.
 */
using System.Collections.Generic;
using System.Globalization;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace ElteVex.Pointers
{
    /// <summary>
    /// Implementuje parametr wskaźnika
    /// </summary>
    public class Param : IXSerializable
    {
        /// <summary>
        /// One named choice: a display name paired with the number it stands for.
        /// </summary>
        public class ParamAvailableValues
        {
            public string Name {get;set;}
            public double Value {get;set;}
        }

        /// <summary>
        /// These defaults apply only to a Param built without setting them; Deserialize overwrites
        /// all three.
        /// </summary>
        public double Value = 1;
        public double RangeMin = -1000;
        public double RangeMax = 1000;
        public List<ParamAvailableValues> AvailableValues;
        public string Label;
        public bool IsDouble;
        public bool IsHidden;

        /// <summary>
        /// A null list and an empty list both count as having no choices.
        /// </summary>
        public bool HasAvailableValues
        {
            get
            {
                return (AvailableValues != null) && (AvailableValues.Count > 0);
            }
        }
        /// <summary>
        /// Zwraca wartość w postaci stringu
        /// </summary>
        /// <param name="numericCulture">Kultura</param>
        /// <returns>Wartość w postaci stringu</returns>
        internal string FormatValue(CultureInfo numericCulture)
        {
            // Only fractional params use the supplied culture; integer params are truncated toward
            // zero and formatted with the current culture, so Value 14.7 shows as "14" and -2.5 as
            // "-2".
            if (IsDouble)
            {
                return string.Format(numericCulture, "{0}",Value);
            }

            return string.Format("{0}", (int)Value);
        }


        /// <summary>
        /// Waliduje wartość
        /// </summary>
        /// <returns><b>true</b> - jeśli wartowiść prawidłowa</returns>
        public bool Validate()
        {
            // Both bounds are inclusive; NaN fails because every comparison with it is false.
            if (RangeMin <= Value && Value <= RangeMax)
            {
                return true;
            }

            return false;
        }

        private List<ParamAvailableValues> CloneAvailableValues()
        {
            List<ParamAvailableValues> res = null;

            // An empty list clones to null, which HasAvailableValues treats the same as the empty
            // list.
            if (HasAvailableValues)
            {
                res = new List<ParamAvailableValues>();

                foreach (var item in AvailableValues)
                {
                    res.Add(new ParamAvailableValues()
                    {
                        Name = item.Name,
                        Value = item.Value,
                    });
                }
            }

           return res; 
        }
        /// <summary>
        /// Klonuje parametr
        /// </summary>
        /// <returns>Klon</returns>
        public Param Clone()
        {
            // Copies every field; AvailableValues gets new item objects, so editing the clone's
            // choices leaves the source untouched.
            return new Param()
            {
                Label = Label,
                Value = Value,
                RangeMin = RangeMin,
                RangeMax = RangeMax,
                IsDouble = IsDouble,
                IsHidden = IsHidden,
                AvailableValues = CloneAvailableValues()
            };
        }

        #region IXSerializable Members

        void IXSerializable.Serialize(XNode node)
        {
            XSerializer container = new XSerializer(node);

            // Only the six scalar fields are written; AvailableValues is not part of the stored
            // form.
            container.Serialize("Label",Label);
            container.Serialize("Value", Value);
            container.Serialize("RangeMin", RangeMin);
            container.Serialize("RangeMax", RangeMax);
            container.Serialize("IsDouble",IsDouble);
            container.Serialize("IsHidden", IsHidden);
        }

        void IXSerializable.Deserialize(Sitana.Framework.Xml.XNode node)
        {
            XSerializer container = new XSerializer(node);

            // Missing entries fall back to the defaults given here rather than the field
            // initializers, e.g. an absent RangeMax becomes 0, not 1000.
            Label = container.Deserialize<string>("Label",null);
            Value = container.Deserialize<double>("Value",0);
            RangeMin = container.Deserialize<double>("RangeMin", 0);
            RangeMax = container.Deserialize<double>("RangeMax", 0);
            IsDouble = container.Deserialize<bool>("IsDouble", false);
            IsHidden = container.Deserialize<bool>("IsHidden", false);
        }

        #endregion
    }
}

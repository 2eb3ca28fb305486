using System;
using System.Linq;

namespace ElteVex.EnumTools
{
    #region EnumerationType Class

    /// <summary>
    /// Implements enumeration type.
    /// Example:
    /// 
    ///    public sealed class Insert : EnumerationType&lt;Insert, InsertValue>
    ///    {
    ///        // ...
    ///    }
    ///    
    ///    Insert insert = Insert.Create(InsertValue.Before);
    ///    
    /// </summary>

    public class EnumerationType<ChildType, EnumType> where ChildType : EnumerationType<ChildType, EnumType>, new()
                                                      where EnumType : struct
    {
        #region Properties

        /// <summary>
        /// Gets the value of the enumeration instance.
        /// </summary>

        public EnumType Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates Enumeration instance with the default value.
        /// </summary>

        public EnumerationType()
        {
        }

        #endregion

        /// <summary>
        /// Creates a enumeration type instance from string.
        /// </summary>
        /// <param name="stringValue">The enumeration type value.</param>

        public static ChildType FromString(string stringValue)
        {
            // A failed parse is ignored; the instance keeps the default -1 value.
            var enumTypeInstance = new ChildType();
            enumTypeInstance.TryParse(stringValue);
            return enumTypeInstance;
        }

        /// <summary>
        /// Gets string that represents current enumeration value.
        /// </summary>
        /// <returns>Returns enum instance object as the string.</returns>

        public override string ToString()
        {
            if (_value.Equals(_defaultValue))
                throw new System.FormatException($"Niepoprawna wartość {_value} dla enuma: {typeof(EnumType)}");

            return $"{_value} ({Convert.ToInt32(_value)})";
        }

        public virtual string ValueToString()
        {
            if (_value.Equals(_defaultValue))
                throw new System.FormatException($"Niepoprawna wartość {_value} dla enuma: {typeof(EnumType)}");

            return $"{Convert.ToInt32(_value)}";
        }

        /// <summary>
        /// Leaves _value unchanged when parsing fails. Enum.TryParse also accepts numeric strings
        /// that match no defined member.
        /// </summary>
        protected virtual bool TryParse(string stringValue)
        {
            EnumType parsed = _defaultValue;
            if (Enum.TryParse<EnumType>(stringValue, out parsed))
            {
                _value = parsed;
                return true;
            }
            return false;
        }

        public static ChildType Create(EnumType value)
        {
            var enumValue = new ChildType();
            enumValue._value = value;
            return enumValue;
        }

        /// <summary>
        /// Implementing Equals interface.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>

        public override bool Equals(object obj)
        {
              
            // Compares by value only, so two instances holding the same value are equal whatever
            // their concrete type.
            EnumerationType<ChildType, EnumType> enumeration = obj as EnumerationType<ChildType, EnumType>;

            if (enumeration != null)
            {
                return object.Equals(this.Value, enumeration.Value);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: equal values give equal hashes.
            return this.Value.GetHashCode();
        }

        #region Members

        protected EnumType _value = _defaultValue;
        /// <summary>
        /// Requires EnumType to accept -1; that value marks an unset instance. If parsing "-1"
        /// fails, the type initialiser throws.
        /// </summary>
        protected static readonly EnumType _defaultValue = (EnumType)Enum.Parse(typeof(EnumType), "-1");

        #endregion
    }

    #endregion
}

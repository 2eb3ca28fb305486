/*
 * Char-backed enumeration wrapper. A string is parsed by taking the code of its first character as
 * the enum's numeric value, and the value is printed back as that character. Both printing methods
 * throw FormatException while the value still equals the -1 default that marks an unparsed
 * instance.
 */
using System;

namespace ElteVex.EnumTools
{
    #region EnumerationChar Class

    /// <summary>
    /// Implements Char-based enumeration.
    /// Example:
    /// 
    ///    public sealed class Compare : EnumerationChar&lt;Compare, CompareValue>
    ///    {
    ///        // ...
    ///    }
    ///    
    ///    Compare value = Compare.FromString(">");
    ///    
    /// </summary>

    public class EnumerationChar<ChildType, EnumType>:
                EnumerationType<ChildType, EnumType>
                    where ChildType : EnumerationType<ChildType, EnumType>, new()
                    where EnumType : struct
    {
        protected override bool TryParse(string stringValue) 
        {
            // Only the first character is read, so "AB" parses like "A", and an empty string
            // throws because index 0 does not exist. The code is formatted as a decimal string so
            // that Enum.TryParse matches it against the numeric value; for example, '>' gives
            // "62".
            int n = (int)(char)stringValue[0];
            string s = $"{n}";
            EnumType parsed = _defaultValue;
            // On failure _value keeps its previous value. FromString in the base type ignores the
            // returned bool, so an unmatched character leaves the -1 default.
            if (Enum.TryParse<EnumType>(s, out parsed)) 
            {
                _value = parsed;
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            if (_value.Equals(_defaultValue))
                throw new System.FormatException($"Niepoprawna wartość {_value} dla enuma: {typeof(EnumType)}");

            // Prints the enum name followed by the character in parentheses, e.g. "Name (>)" for
            // the value 62.
            return $"{_value} ({(char)Convert.ToInt32(_value)})";
        }

        public override string ValueToString()
        {
            if (_value.Equals(_defaultValue))
                throw new System.FormatException($"Niepoprawna wartość {_value} dla enuma: {typeof(EnumType)}");

            return $"{(char)Convert.ToInt32(_value)}";
        }
    }

    #endregion EnumerationChar Class
}

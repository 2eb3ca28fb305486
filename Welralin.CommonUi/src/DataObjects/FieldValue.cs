/*
 * A double that may be absent and carries a change flag, converted implicitly from
 * CurrentState.FieldValue<double>. Equality treats two empty values as equal and ignores
 * IsChanged. When both values are set, their difference must be below double.Epsilon, which only
 * an exact match satisfies. SetValue and Reset let one instance be reused as a scratch value.
 */
using ElteVex.Containers;

namespace Welralin.CommonUi.DataObjects
{
	public struct FieldValue
	{
		public double Value;
		public bool HasValue;
        public bool IsChanged;

        public static implicit operator FieldValue( CurrentState.FieldValue<double> val)
        {
            return new FieldValue { Value = val.Value, HasValue = val.HasValue, IsChanged = val.IsChanged };
        }

		public override bool Equals( object obj )
		{
			if( obj is FieldValue )
			{
				var val = (FieldValue)obj;
				if( !val.HasValue )
				{
					return !HasValue;
				}

				if( !HasValue )
				{
					return false;
				}

				return System.Math.Abs( Value - val.Value ) < double.Epsilon;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode() ^ ( HasValue ? -1 : 0 );
		}

		public void SetValue( double value, bool changed = true )
		{
			Value = value;
			HasValue = true;
            IsChanged = changed;
		}

		public void Reset()
		{
			Value = 0;
			HasValue = false;
            IsChanged = false;
		}

        public override string ToString()
        {
            return $@"HasValue: {HasValue}, IsChanged: {IsChanged}, Value: {Value}";
        }
    }
}

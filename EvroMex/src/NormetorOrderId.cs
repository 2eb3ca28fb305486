/*
 * Holds an order identifier string, compares it by value and checks that it has the expected
 * format.
 */
using System;
using System.Runtime.CompilerServices;
using ElteVex.EnumTools;

namespace EvroMex
{
	public class NormetorOrderId
	{
		public string Value { get; private set; }

		public NormetorOrderId(string value)
		{
			Value = value;
		}

		public bool Validate()
		{
			if (string.IsNullOrWhiteSpace(Value))
			{
				return false;
			}
			// Must be exactly 10 characters that int.TryParse accepts: "0000012345" passes, while
			// "3000000000" fails because it exceeds int.MaxValue, and "-123456789" passes.
			if (Value.Length != 10)
			{
				return false;
			}
			int result = 0;
			return int.TryParse(Value, out result);
		}

		public override string ToString()
		{
			return Value;
		}

		/// <summary>
		/// Hash and equality both use Value, so an instance built with null throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			return obj is NormetorOrderId && Value.Equals(((NormetorOrderId)obj).Value);
		}

		public bool Equals(NormetorOrderId obj)
		{
			if (obj == null)
			{
				return false;
			}
			return Value.Equals(obj.Value);
		}
	}
}

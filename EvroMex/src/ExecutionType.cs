/*
 * Wraps the execution-type enum as an EnumerationChar type with an implicit conversion from its
 * raw enum value; Unknow is -1.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class ExecutionType : EnumerationChar<ExecutionType, ExecutionType.ExecutionTypeValue>
	{
		public enum ExecutionTypeValue
		{
			Unknow = -1,
			New = 48,
			PartiallyExecuted = 49,
			Executed = 50,
			Canceled = 52,
			Modified = 53,
			Rejected = 56,
			Transaction = 70,
			OrderStatus = 73
		}

		public static implicit operator ExecutionType(ExecutionTypeValue someValue)
		{
			return new ExecutionType
			{
				_value = someValue
			};
		}
	}
}

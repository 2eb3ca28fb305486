namespace EvroMex
{
	/// <summary>
	/// Id of a request (tags 11, 923, 584, 710); the server echoes it in its answers, which are
	/// matched by value.
	/// </summary>
	public class RequestId
	{
		public string Value { get; private set; }

		public RequestId(string value)
		{
			Value = value;
		}

		public override string ToString()
		{
			return Value;
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			RequestId other = obj as RequestId;
			return other != null && string.Equals(Value, other.Value);
		}
	}
}

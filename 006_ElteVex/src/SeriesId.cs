namespace ElteVex
{
	/// <summary>
	/// Order matches the series kinds a history may hold.
	/// </summary>
	public enum SeriesId
	{
		Value,
		Volume,
		Lop,
		Open,
		Min,
		Max
	}
}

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
		Max,
		// Other names callers use for the same series.
		VALUE = Value,
		ValueSeriesId = Value,
		VOLUME = Volume,
		VolumeSeriesId = Volume,
		LOP = Lop,
		LopSeriesId = Lop,
		RTableLowValues = Min,
		RTableHighValues = Max,
		RTableCloseValues = Open,
	}
}

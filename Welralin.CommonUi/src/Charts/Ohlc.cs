namespace Welralin.CommonUi.Charts
{
	using System;

	/// <summary>	An ohlc. </summary>
	public struct Ohlc
	{
		#region Properties

		public float Open
		{
			get;
			private set;
		}

		public float High
		{
			get;
			private set;
		}

		public float Low
		{
			get;
			private set;
		}

		public float Close
		{
			get;
			private set;
		}

		public bool IsFilled
		{
			get;
			private set;
		}

		public int FirstRecordIndex
		{
			get;
			private set;
		}

		public int LastRecordIndex
		{
			get;
			private set;
		}

		#endregion

		#region Methods

		/// <summary>	Clears this object to its blank/initial state. </summary>
		public void Clear()
		{
			Open = 0;
			Close = 0;
			High = 0;
			Low = 0;
			IsFilled = false;
			FirstRecordIndex = LastRecordIndex = 0;
		}

		/// <summary>	Aggregate value. </summary>
		/// <param name="value">		  The value.</param>
		/// <param name="recordIndex">	  Zero-based index of the record.</param>
		public void AggregateValue( float value, int recordIndex )
		{
			// Later values widen high and low and replace close; open stays at the first value.
			if( IsFilled )
			{
				High = Math.Max( High, value );
				Low = Math.Min( Low, value );
				Close = value;
				LastRecordIndex = recordIndex;
			}
			else
			{
				// The first value seeds all four prices, so a period with one record is a flat
				// point.
				Open = value;
				High = value;
				Low = value;
				Close = value;
				FirstRecordIndex = LastRecordIndex = recordIndex;
			}
			IsFilled = true;
		}

		/// <summary>	Aggregate value. </summary>
		/// <param name="close">		  The close.</param>
		/// <param name="open">			  The open.</param>
		/// <param name="min">			  The minimum.</param>
		/// <param name="max">			  The maximum.</param>
		/// <param name="recordIndex">	  Zero-based index of the record.</param>
		internal void AggregateValue( float close, float open, float min, float max, int recordIndex )
		{
			if( IsFilled )
			{
				High = Math.Max( High, max );
				Low = Math.Min( Low, min );
				Close = close;
				LastRecordIndex = recordIndex;
			}
			else
			{
				Open = open;
				High = max;
				Low = min;
				Close = close;
				FirstRecordIndex = LastRecordIndex = recordIndex;
			}
			IsFilled = true;
		}

		/// <summary>	Updates the Ohlc. </summary>
		/// <param name="minVal">  The minimum.</param>
		/// <param name="factor">  The factor.</param>
		/// <param name="rest">The addition.</param>
		public void UpdateOhlc( float minVal, float factor, float rest )
		{
			// Empty periods are left at zero rather than scaled.
			if( IsFilled )
			{
				Close = ( Close - minVal ) * factor + rest;
				Open = ( Open - minVal ) * factor + rest;
				High = ( High - minVal ) * factor + rest;
				Low = ( Low - minVal ) * factor + rest;
			}
		}

		/// <summary>	Converts this object to a string. </summary>
		/// <returns>	A string that represents this object. </returns>
		public override string ToString()
		{
			if( IsFilled )
			{
				return string.Format( "o: {0}; c: {1}; low: {2}; high: {3}, f: {4}, l: {5}", Open, Close, Low, High,
					FirstRecordIndex, LastRecordIndex );
			}
			return "Empty";
		}
		#endregion
	}
}

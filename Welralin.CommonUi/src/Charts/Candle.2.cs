namespace Welralin.CommonUi.Charts
{
	using Microsoft.Xna.Framework;

	using Sitana.Framework.Graphics;

	/// <summary>	A candle. </summary>
	internal struct Candle : IBigGraphicsElement
	{
		#region Fields

		private Vector2[] _lines;
		private Vector2[] _rectangles;
		private bool _increase;

		#endregion

		/// <summary>
		/// The element counts as filled once SetCoordinates has run; Clear nulls the arrays to mark
		/// it empty.
		/// </summary>
		internal bool IsFilled => _lines != null;

		#region Methods

		/// <summary>	Normalize. </summary>
		/// <param name="minVal"> The minimum value.</param>
		/// <param name="factor"> The factor.</param>
		/// <param name="add">	  The addition.</param>
		public void Normalize( float minVal, float factor, float add )
		{
			if( IsFilled )
			{
				// Lines and rectangles hold raw prices until this runs, so it must come before
				// UpdateBeforePainting.
				GraphicsHelper.NormalizePoints( _lines, minVal, factor, add );
				GraphicsHelper.NormalizePoints( _rectangles, minVal, factor, add );
			}
		}

		/// <summary>	Updates the before painting described by bottomLeft. </summary>
		/// <param name="bottomLeft">	The bottom left.</param>
		public void UpdateBeforePainting( Vector2 bottomLeft )
		{
			if( IsFilled )
			{
				GraphicsHelper.UpdatePointsBeforePainting( _lines, bottomLeft );
				GraphicsHelper.UpdatePointsBeforePainting( _rectangles, bottomLeft );
			}
		}

		/// <summary>	Clears this object to its blank/initial state. </summary>
		public void Clear()
		{
			_lines = null;
			_rectangles = null;
		}

		/// <summary>	Sets the coordinates. </summary>
		/// <param name="ohlc">			   The ohlc.</param>
		/// <param name="ohlcIndex">	   Zero-based index of the ohlc.</param>
		/// <param name="halfWidthElement">Width of the half element.</param>
		public void SetCoordinates( Ohlc ohlc, int ohlcIndex, int halfWidthElement )
		{
			// Twelve points form six line segments: two wick segments and the four sides of the
			// body.
			if( _lines == null ) _lines = new Vector2[ 12 ];
			// A flat period (close equal to open) counts as falling and takes the decrease colour.
			_increase = ohlc.Close > ohlc.Open;
			float max = _increase ? ohlc.Close : ohlc.Open;
			float min = _increase ? ohlc.Open : ohlc.Close;
			int left = ohlcIndex - halfWidthElement, right = ohlcIndex + halfWidthElement;

			// The wick is split into upper and lower parts so it does not cross the body.
			_lines[ 0 ] = new Vector2( ohlcIndex, ohlc.High );
			_lines[ 1 ] = new Vector2( ohlcIndex, max );

			_lines[ 2 ] = new Vector2( ohlcIndex, min );
			_lines[ 3 ] = new Vector2( ohlcIndex, ohlc.Low );

			_lines[ 4 ] = new Vector2( left, min );
			_lines[ 5 ] = new Vector2( right, min );
			_lines[ 6 ] = new Vector2( right, min );
			_lines[ 7 ] = new Vector2( right, max );
			_lines[ 8 ] = new Vector2( right, max );
			_lines[ 9 ] = new Vector2( left, max );
			_lines[ 10 ] = new Vector2( left, max );
			_lines[ 11 ] = new Vector2( left, min );

			// No filled body is kept when open equals close or the width is zero, because the
			// rectangle would have no area.
			if( min != max && halfWidthElement > 0 )
			{
				// Six points form two triangles covering the body, reusing the array between
				// calls.
				if( _rectangles == null ) _rectangles = new Vector2[ 6 ];
				_rectangles[ 0 ] = new Vector2( left, max );
				_rectangles[ 1 ] = new Vector2( left, min );
				_rectangles[ 2 ] = new Vector2( right, min );
				_rectangles[ 3 ] = new Vector2( right, min );
				_rectangles[ 4 ] = new Vector2( right, max );
				_rectangles[ 5 ] = new Vector2( left, max );
			}
			else _rectangles = null;
		}

		/// <summary>	Draw lines. </summary>
		/// <param name="advancedDrawBatch"> The draw batch.</param>
		/// <param name="color">			 The color.</param>
		public void DrawLines( AdvancedDrawBatch advancedDrawBatch, Color color )
		{
			if( IsFilled )
			{
				for( int i = 0; i < _lines.Length; i++ )
				{
					advancedDrawBatch.PushVertex( _lines[ i ], color );
				}
			}
		}

		/// <summary>	Draw a rectangle. </summary>
		/// <param name="advancedDrawBatch">  The draw batch.</param>
		/// <param name="decreaseColor">	  Color of the decrease.</param>
		/// <param name="increaseColor">	  Color of the increase.</param>
		public void DrawRectangle( AdvancedDrawBatch advancedDrawBatch, Color decreaseColor, Color increaseColor )
		{
			if( IsFilled && _rectangles != null )
			{
				// Filled in the rising or falling colour; the outline from DrawLines uses a single
				// colour.
				GraphicsHelper.DrawLines( advancedDrawBatch, _increase ? increaseColor : decreaseColor, _rectangles );
			}
		}

		#endregion
	}
}

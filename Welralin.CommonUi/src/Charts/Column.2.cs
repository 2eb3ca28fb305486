namespace Welralin.CommonUi.Charts
{
	using Microsoft.Xna.Framework;

	using Sitana.Framework.Graphics;

	/// <summary>	A column. </summary>
	internal struct Column : IBigGraphicsElement
	{
		#region Fields

		private Vector2[] _decreaseLines;
		private Vector2[] _increaseLines;
		private Vector2[] _rectangles;

		/// <summary>
		/// The base is always zero, so columns rise or fall from zero rather than from the open.
		/// </summary>
		private static readonly float _base;

		private bool _increase;

		#endregion

		internal bool IsFilled => _rectangles != null || _decreaseLines != null || _increaseLines != null;

		#region Constructors

		static Column()
		{
			_base = 0;
		}

		#endregion

		#region Methods

		/// <summary>	Normalize. </summary>
		/// <param name="minVal"> The minimum value.</param>
		/// <param name="factor"> The factor.</param>
		/// <param name="add">	  The addition.</param>
		public void Normalize( float minVal, float factor, float add )
		{
			if( IsFilled )
			{
				GraphicsHelper.NormalizePoints( _decreaseLines, minVal, factor, add );
				GraphicsHelper.NormalizePoints( _increaseLines, minVal, factor, add );
				GraphicsHelper.NormalizePoints( _rectangles, minVal, factor, add );
			}
		}

		/// <summary>	Updates the before painting described by bottomLeft. </summary>
		/// <param name="bottomLeft">	The bottom left.</param>
		public void UpdateBeforePainting( Vector2 bottomLeft )
		{
			if( IsFilled )
			{
				GraphicsHelper.UpdatePointsBeforePainting( _decreaseLines, bottomLeft );
				GraphicsHelper.UpdatePointsBeforePainting( _increaseLines, bottomLeft );
				GraphicsHelper.UpdatePointsBeforePainting( _rectangles, bottomLeft );
			}
		}

		/// <summary>	Clears this object to its blank/initial state. </summary>
		public void Clear()
		{
			_decreaseLines = null;
			_increaseLines = null;
			_rectangles = null;
		}

		/// <summary>	Sets the coordinates. </summary>
		/// <param name="ohlc">			   The ohlc.</param>
		/// <param name="ohlcIndex">	   Zero-based index of the ohlc.</param>
		/// <param name="halfWidthElement">Width of the half element.</param>
		public void SetCoordinates( Ohlc ohlc, int ohlcIndex, int halfWidthElement )
		{
			// A close exactly at zero counts as rising.
			_increase = ohlc.Close >= _base;
			// A filled column needs a nonzero height and a nonzero width; otherwise a line is
			// drawn instead.
			if( _base != ohlc.Close && halfWidthElement > 0 )
			{
				if( _rectangles == null ) _rectangles = new Vector2[ 6 ];
				// Only one shape is kept at a time, so the line arrays are dropped whenever a
				// rectangle is built.
				_decreaseLines = null;
				_increaseLines = null;
				// Example: a close of -3 gives max 0 and min -3, a body hanging below the base.
				float max = _increase ? ohlc.Close : _base;
				float min = _increase ? _base : ohlc.Close;
				int left = ohlcIndex - halfWidthElement, right = ohlcIndex + halfWidthElement;
				_rectangles[ 0 ] = new Vector2( left, max );
				_rectangles[ 1 ] = new Vector2( left, min );
				_rectangles[ 2 ] = new Vector2( right, min );
				_rectangles[ 3 ] = new Vector2( right, min );
				_rectangles[ 4 ] = new Vector2( right, max );
				_rectangles[ 5 ] = new Vector2( left, max );
			}
			else
			{
				// Only one of the two line arrays is set here; the other keeps any earlier value
				// until Clear or a rectangle resets it.
				_rectangles = null;
				if( ohlc.Close >= _base )
					PrepareLines( ref _increaseLines, ohlcIndex, halfWidthElement, _base, ohlc.Close );
				else PrepareLines( ref _decreaseLines, ohlcIndex, halfWidthElement, _base, ohlc.Close );
			}
		}

		/// <summary>
		/// With zero width, draws a vertical line from base to close; otherwise, for a flat column,
		/// a horizontal line along the base spanning the column width.
		/// </summary>
		private static void PrepareLines(ref Vector2[] lines, int ohlcIndex, int halfWidthElement, float baseValue, float close )
		{
			if( lines == null ) lines = new Vector2[ 2 ];
			if( halfWidthElement == 0 )
			{
				lines[ 0 ] = new Vector2( ohlcIndex, baseValue );
				lines[ 1 ] = new Vector2( ohlcIndex, close );
			}
			else
			{
				lines[ 0 ] = new Vector2( ohlcIndex - halfWidthElement, baseValue );
				lines[ 1 ] = new Vector2( ohlcIndex + halfWidthElement, baseValue );
			}
		}

		/// <summary>	Draw lines. </summary>
		/// <param name="advancedDrawBatch">  The draw batch.</param>
		/// <param name="decreaseColor">	  Color of the decrease.</param>
		/// <param name="increaseColor">	  Color of the increase.</param>
		public void DrawLines( AdvancedDrawBatch advancedDrawBatch, Color decreaseColor, Color increaseColor )
		{
			// Each line array carries its own colour, unlike the rectangle, which uses _increase.
			if( _increaseLines != null )
			{
				for( int i = 0; i < _increaseLines.Length; i++ )
				{
					advancedDrawBatch.PushVertex( _increaseLines[i], increaseColor );
				}
			}

			if( _decreaseLines != null )
			{
				for( int i = 0; i < _decreaseLines.Length; i++ )
				{
					advancedDrawBatch.PushVertex( _decreaseLines[i], decreaseColor );
				}
			}
		}

		/// <summary>	Draw a rectangle. </summary>
		/// <param name="advancedDrawBatch">  The draw batch.</param>
		/// <param name="decreaseColor">	  Color of the decrease.</param>
		/// <param name="increaseColor">	  Color of the increase.</param>
		public void DrawRectangle( AdvancedDrawBatch advancedDrawBatch, Color decreaseColor, Color increaseColor )
		{
			if( _rectangles != null )
			{
				GraphicsHelper.DrawLines( advancedDrawBatch, _increase ? increaseColor : decreaseColor, _rectangles );
			}
		}

		#endregion
	}
}

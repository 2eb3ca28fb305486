namespace Welralin.CommonUi.Charts
{
	using Microsoft.Xna.Framework;

	using Sitana.Framework.Graphics;

	/// <summary>	A tree. </summary>
	internal struct Tree : IBigGraphicsElement
	{
		#region Fields

		private Vector2[] _trunk;
		private Vector2[] _leftBranch;
		private Vector2[] _rightBranch;
		internal bool _increase;

		#endregion

		/// <summary>
		/// Only the trunk marks the element as filled; branches are absent when the width is zero.
		/// </summary>
		internal bool IsFilled => _trunk != null;

		#region Methods

		/// <summary>	Normalize. </summary>
		/// <param name="minVal"> The minimum value.</param>
		/// <param name="factor"> The factor.</param>
		/// <param name="add">	  The addition.</param>
		public void Normalize( float minVal, float factor, float add )
		{
			if( IsFilled )
			{
				GraphicsHelper.NormalizePoints( _trunk, minVal, factor, add );
				GraphicsHelper.NormalizePoints( _leftBranch, minVal, factor, add );
				GraphicsHelper.NormalizePoints( _rightBranch, minVal, factor, add );
			}
		}

		/// <summary>	Updates the before painting described by bottomLeft. </summary>
		/// <param name="bottomLeft">	The bottom left.</param>
		public void UpdateBeforePainting( Vector2 bottomLeft )
		{
			if( IsFilled )
			{
				GraphicsHelper.UpdatePointsBeforePainting( _trunk, bottomLeft );
				GraphicsHelper.UpdatePointsBeforePainting( _leftBranch, bottomLeft );
				GraphicsHelper.UpdatePointsBeforePainting( _rightBranch, bottomLeft );
			}
		}

		/// <summary>	Clears this object to its blank/initial state. </summary>
		public void Clear()
		{
			_trunk = null;
			_leftBranch = null;
			_rightBranch = null;
		}

		/// <summary>	Sets the coordinates. </summary>
		/// <param name="ohlc">			   The ohlc.</param>
		/// <param name="ohlcIndex">	   Zero-based index of the ohlc.</param>
		/// <param name="halfWidthElement">Width of the half element.</param>
		public void SetCoordinates( Ohlc ohlc, int ohlcIndex, int halfWidthElement )
		{
			if( _trunk == null ) _trunk = new Vector2[ 2 ];
			// Unlike Candle, a flat period (close equal to open) counts as rising here.
			_increase = ohlc.Close >= ohlc.Open;
			_trunk[ 0 ] = new Vector2( ohlcIndex, ohlc.Low );
			_trunk[ 1 ] = new Vector2( ohlcIndex, ohlc.High );
			// Zero width leaves only the trunk, so a narrow chart still shows the high to low
			// range.
			if( halfWidthElement > 0 )
			{
				if( _leftBranch == null ) _leftBranch = new Vector2[ 2 ];
				if( _rightBranch == null ) _rightBranch = new Vector2[ 2 ];
				int left = ohlcIndex - halfWidthElement, right = ohlcIndex + halfWidthElement;
				// Each branch is a two point segment ending at the trunk.
				_leftBranch[ 0 ] = new Vector2( left, ohlc.Open );
				_leftBranch[ 1 ] = new Vector2( ohlcIndex, ohlc.Open );
				_rightBranch[ 0 ] = new Vector2( ohlcIndex, ohlc.Close );
				_rightBranch[ 1 ] = new Vector2( right, ohlc.Close );
			}
			else
			{
				_leftBranch = null;
				_rightBranch = null;
			}
		}

		/// <summary>	Draw lines. </summary>
		/// <param name="advancedDrawBatch">  The draw batch.</param>
		/// <param name="decreaseColor">	  Color of the decrease.</param>
		/// <param name="increaseColor">	  Color of the increase.</param>
		public void DrawLines( AdvancedDrawBatch advancedDrawBatch, Color decreaseColor, Color increaseColor )
		{
			if( IsFilled )
			{
				// All three segments share one colour; null branches are passed to DrawLines when
				// width was zero.
				Color color = _increase ? increaseColor : decreaseColor;
				GraphicsHelper.DrawLines( advancedDrawBatch, color, _leftBranch );
				GraphicsHelper.DrawLines( advancedDrawBatch, color, _trunk );
				GraphicsHelper.DrawLines( advancedDrawBatch, color, _rightBranch );
			}
		}

		#endregion
	}
}

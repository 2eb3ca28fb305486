namespace Welralin.CommonUi.Charts
{
    using System.Text;

	/// <summary>	Axis data. </summary>
    internal class AxisData
    {
		#region Fields

		public float StartTextPosition;
		public float GridLinePosition;
		public StringBuilder Text = new StringBuilder();

		#endregion

		#region Constructors

		public AxisData()
        {

        }

		/// <summary>	Constructor. </summary>
		/// <param name="startTextPosition"> The start text position.</param>
		/// <param name="gridLinePosition">	 The grid line position.</param>
		/// <param name="text">				 The text.</param>
		public AxisData(float startTextPosition, float gridLinePosition, StringBuilder text)
        {
            StartTextPosition = startTextPosition;
            GridLinePosition = gridLinePosition;
            // The builder passed in is kept as given, so later changes to it show in this label.
            Text = text;
        }

		#endregion

		#region Methods

		/// <summary>	Converts this object to a string. </summary>
		/// <returns>	A string that represents this object. </returns>
		public override string ToString()
        {
            return string.Format( "StartTextPosition: {0}; GridLinePosition: {1}; Text: {2}",
                StartTextPosition.ToString( ":000.00" ), GridLinePosition.ToString( ":000.00" ), Text );
		}

		/// <summary>	Clears this object to its blank/initial state. </summary>
        internal virtual void Clear()
        {
			// MaxValue marks the positions as unset, so a cleared label is not confused with one
			// at zero.
			StartTextPosition = float.MaxValue;
			GridLinePosition = float.MaxValue;
            // The builder is emptied and kept so it can be reused without a new allocation.
            Text.Clear();
        }
		#endregion
	}
}

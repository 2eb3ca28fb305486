/*
 * Holds a displayed time as "HH:MM:SS" text and keeps the raw DateTime. TableItem sorts by that
 * DateTime.
 */
using System;
using static ElteVex.Containers.CurrentState;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.DataObjects
{
	public class SharedTimeValue : SharedString
	{
		public DateTime? Time { get; private set; }
		
		public void Set(FieldValue<DateTime> value)
		{
			if (value.HasValue)
			{
				Time = value.Value;
				Format("{0:00}:{1:00}:{2:00}", value.Value.Hour, value.Value.Minute, value.Value.Second);
			}
			else
			{
				Time = null;
				// A missing value is shown as "-" and Time becomes null.
				StringValue = "-";
			}
		}
	}
}

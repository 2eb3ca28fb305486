/*
 * Tracks whether the device screen is on by listening for the system screen-on and screen-off
 * broadcasts and storing the result in a static flag.
 */
using Android.Content;

namespace Welralin.CommonUi
{
    public class ScreenOnOfReceiver : BroadcastReceiver
	{
		#region Public properties

        /// <summary>
        /// Starts true, so code that reads it before any broadcast assumes the screen is on.
        /// </summary>
        public static bool ScreenOn { get; private set; } = true;

		#endregion Public properties

		#region Public constructors

		static ScreenOnOfReceiver()
		{
			_intentFilter = new IntentFilter();
			_intentFilter.AddAction(Intent.ActionScreenOn);
			_intentFilter.AddAction(Intent.ActionScreenOff);
		}

		#endregion Public constructors

		#region Public methods

		public static void RegisterReciever(Context context)
		{
			// Each call creates a new receiver and keeps only the latest one, which
			// UnregisterReciever later detaches.
			_receiver = new ScreenOnOfReceiver();
			context.RegisterReceiver(_receiver, _intentFilter);
		}

		public static void UnregisterReciever(Context context)
		{
			context.UnregisterReceiver(_receiver);
			_receiver = null;
		}

		public override void OnReceive(Context context, Intent intent)
		{
            // Other actions leave ScreenOn unchanged.
            if(intent.Action == Intent.ActionScreenOn)
            {
                ScreenOn = true;
            }
            else if(intent.Action == Intent.ActionScreenOff)
            {
                ScreenOn = false;
            }
		}

		#endregion Public methods

		#region Private fields

		private static IntentFilter _intentFilter;
		private static ScreenOnOfReceiver _receiver = null;

		#endregion Private fields
	}
}

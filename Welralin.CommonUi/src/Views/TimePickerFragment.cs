/*
 * Shows a 24-hour Android time picker as a dialog fragment and reports the chosen time through a
 * callback. NewInstance must run first, because it stores the starting value and the newest
 * fragment in static fields that OnCreateDialog, OnTimeSet and ClosePicker read later. On API 21
 * and up, a themed dialog style is picked from the app theme name. On older versions the default
 * dialog is used, and its hour and minute dividers are recoloured when it is shown.
 */
using System;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Text.Format;
using System.Collections.Generic;
using Android.Support.V4.Content;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Views;
using Java.Lang.Reflect;
using Android.Graphics;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Views
{
	/// <summary>
	/// A simple <see cref="Android.App.DialogFragment"/> subclass.
	/// Use the <see cref="TimePickerFragment.NewInstance"/> factory method to
	/// create an instance of this fragment.
	/// </summary>
	public class TimePickerFragment : DialogFragment, TimePickerDialog.IOnTimeSetListener
	{
		/// <summary>
		/// Evaluates to "X:TIMEPICKERFRAGMENT".
		/// </summary>
		public static readonly string TAG = "X:" + typeof(TimePickerFragment).Name.ToUpper();
		/// <summary>
		/// Starts as an empty delegate, so invoking it is a no-op until NewInstance assigns the
		/// caller's handler.
		/// </summary>
		private Action<DateTime> _timeSelectedHandler = delegate {};

		/// <summary>
		/// These are static, so every instance shares them. Each call to NewInstance overwrites
		/// both, and only the most recent fragment and value are used.
		/// </summary>
		private static DateTime _selected;
		private static TimePickerFragment _timeFragment;

		/// <summary>
		/// Runs when the login popup event fires and dismisses the dialog of the most recently
		/// created fragment, if that dialog exists.
		/// </summary>
		private static void ClosePicker(object sender, EventArgs e)
		{
			if (_timeFragment.Dialog != null)
			_timeFragment.Dialog.Dismiss();
		}

		/// <summary>
		/// Each call adds ClosePicker to the login popup event again.
		/// </summary>
		public static TimePickerFragment NewInstance(DateTime selected, Action<DateTime> onTimeSelected)
		{
			_timeFragment = new TimePickerFragment();
			Services.Get<NomServiceProvider>().ShowLoginPopupHandler += ClosePicker;
			TimePickerFragment frag = _timeFragment;
			frag._timeSelectedHandler = onTimeSelected;
			_selected = selected;
			return frag;
		}

		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			// Theme names are matched by substring. "Blue" is checked first, then "White", and any
			// other theme gets the green style. The final argument true selects 24-hour mode.
			if ((int)Build.VERSION.SdkInt >= 21) {
				Dictionary<AndroidStylesEnum,int> styles = Singleton<AndroidResourceManager>.Instance.Styles;
				if(Services.Get<AppBehavior>().Theme.Contains("Blue"))
				{
					return new TimePickerDialog(base.Activity,styles[AndroidStylesEnum.ThemeDateTimePickerBlue],this,_selected.Hour,_selected.Minute,true);
				}
				else if(Services.Get<AppBehavior>().Theme.Contains("White")){
					return new TimePickerDialog(base.Activity,styles[AndroidStylesEnum.ThemeDateTimePickerWhite],this,_selected.Hour,_selected.Minute,true);
				}
				return new TimePickerDialog(base.Activity,styles[AndroidStylesEnum.ThemeDateTimePickerGreen],this,_selected.Hour,_selected.Minute,true);
			}

			// Pre-21 path: no style id is given, and colouring is done after the dialog appears,
			// through Dialog_ShowEvent.
			TimePickerDialog timePickerDialog = new TimePickerDialog(base.Activity,this,_selected.Hour,_selected.Minute,true);
			timePickerDialog.ShowEvent +=Dialog_ShowEvent;
			// Both the empty title and the NoTitle feature are set before the dialog is returned.
			timePickerDialog.SetTitle ("");
			timePickerDialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
			return timePickerDialog;
		}

		/// <summary>
		/// Keeps the calendar day of _selected and replaces the time with the chosen hour and
		/// minute, with seconds at zero. For example, a start value at 08:15 and a pick of 14:30
		/// give the same day at 14:30:00.
		/// </summary>
		public void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute)
		{
			DateTime date=new DateTime(_selected.Year,_selected.Month,_selected.Day);
			TimeSpan time=new TimeSpan(hourOfDay,minute,0);
			date = date.Date + time;
			_timeSelectedHandler(date);
		}

		void Dialog_ShowEvent (object sender, EventArgs e)
		{
			var dialog = (TimePickerDialog)sender;
			var resources = Android.Content.Res.Resources.System;
			// The picker view is looked up through the framework's own "timePicker" id, resolved
			// from the system resources.
			var timePickerId = resources.GetIdentifier("timePicker", "id", "android");
			ColorizeTimePicker (dialog.FindViewById<Android.Widget.TimePicker> (timePickerId));
		}

		/// <summary>
		/// The hour and minute NumberPickers are found through system ids. Under a "White" theme
		/// their dividers are left unchanged.
		/// </summary>
		public static void ColorizeTimePicker(Android.Widget.TimePicker timePicker)
		{
			var resources = Android.Content.Res.Resources.System;

			var hourNumberPickerId = resources.GetIdentifier("hour", "id", "android");
			var minuteNumberPickerId = resources.GetIdentifier("minute", "id", "android");

			var hourPicker = (Android.Widget.NumberPicker) timePicker.FindViewById(hourNumberPickerId);
			var minutePicker = (Android.Widget.NumberPicker) timePicker.FindViewById(minuteNumberPickerId);

			if(!Services.Get<AppBehavior>().Theme.Contains("White"))
			{
				SetDividerColor (hourPicker);
				SetDividerColor (minutePicker);
			}

		}

		/// <summary>
		/// Returns at once for a null picker, which covers a lookup that found no view.
		/// </summary>
		private static void SetDividerColor(Android.Widget.NumberPicker picker)
		{
			if (picker == null)
				return;

			Android.Graphics.Color col = Android.Graphics.Color.Wheat;
			Dictionary<AndroidColorsEnum,int> colors = Singleton<AndroidResourceManager>.Instance.Colors;
			Activity mainActivity = Platform.MainActivity();
			// The loop runs once per child of the picker. Each pass does the same reflection write
			// and invalidates the picker.
			for (int i = picker.ChildCount,j=0; j < i; j++)
			{

				// Uses reflection to make the private mSelectionDivider field writable, then
				// replaces its drawable with a solid ColorDrawable.
				var dividerField = picker.Class.GetDeclaredField("mSelectionDivider");
				dividerField.Accessible = true;
				if(Services.Get<AppBehavior>().Theme.Contains("Blue"))
				{
					// converts value to int color hex value
					col = new Android.Graphics.Color(ContextCompat.GetColor(mainActivity.ApplicationContext,colors[AndroidColorsEnum.Blue]));
				}
				else
				{
					// Any theme without "Blue" gets the green colour, read from the app's colour
					// resources.
					col = new Android.Graphics.Color(ContextCompat.GetColor(mainActivity.ApplicationContext,colors[AndroidColorsEnum.Green]));
				}
				ColorDrawable colorDrawable = new ColorDrawable(col);
				dividerField.Set(picker, colorDrawable);
				picker.Invalidate();
			} 
		}
	}

}

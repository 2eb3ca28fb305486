/*
 * Base game activity that sets up app-wide services when created. These are a screen on/off
 * receiver, the fingerprint password manager, and style resource ids. A new intent clears the
 * app's notifications and hands extras prefixed with the package name to AppBehavior as startup
 * parameters. A back press goes first to the extended keyboard, and only otherwise to
 * MainController navigation.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Xna.Framework;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Logs;
using Sitana.Framework.Misc;
using Sitana.Framework.UI.Android;
using System.Collections.Generic;

namespace Welralin.CommonUi
{
	public class NomActivityBase : AndroidGameActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Paired with UnregisterReciever in OnDestroy.
			ScreenOnOfReceiver.RegisterReciever(this);
			FingerprintPasswordManager.Register(this);

			// The date and time pickers' themes, found by the styles' names in the app's resources.
			var styles = new Dictionary<AndroidStylesEnum, int>();
			foreach (AndroidStylesEnum style in System.Enum.GetValues(typeof(AndroidStylesEnum)))
				styles[style] = Resources.GetIdentifier(style.ToString(), "style", PackageName);
			// GetIdentifier returns 0 for a style name the app does not define.
			Singleton<AndroidResourceManager>.Instance.RegisterResources(styles);
		}

		protected override void OnNewIntent(Intent intent)
		{
			(GetSystemService(Context.NotificationService) as NotificationManager).CancelAll();
			PrepareAction(intent);
		}

		/// <summary>
		/// Acts only when the "&lt;package&gt;.PushData" extra exists; with package "a.b", extra
		/// "a.b.Id" becomes parameter "Id".
		/// </summary>
		protected void PrepareAction(Intent intent)
		{
			if (intent.HasExtra(PackageName + ".PushData"))
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				string prefix = PackageName + ".";
				int index = prefix.Length;

				foreach (string key in intent.Extras.KeySet())
				{
					if (key.StartsWith(prefix))
					{
						string val = intent.GetStringExtra(key);
						parameters.Add(key.Substring(index), val);
					}
				}
				Services.Get<AppBehavior>().SetStartupParameters(parameters);
			}
		}

		public override void OnBackPressed()
		{
			// With no keyboard manager the ?. gives null, which is not true, so navigation back
			// runs.
			if (Singleton<ExtendedKeyboardManager>.Instance?.OnBackPressed() != true)
				MainController.Current.GoBack();
		}

		protected override void OnDestroy()
		{
			// Unregistered before base.OnDestroy, while the activity is still valid.
			ScreenOnOfReceiver.UnregisterReciever(this);
			base.OnDestroy();
		}
	}
}

/*
 * Detects an Android emulator from the build fingerprint and, when it finds one, puts up a dialog
 * whose only action closes the activity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace ElteVex.Android
{
    public static class EmulatorTool
    {
        public static Boolean IsRunOnEmulator()
        {
            // Android SDK emulator
            String fingerPrint = Build.Fingerprint;
            if (String.IsNullOrWhiteSpace(fingerPrint))
            {
                return false;
            }
            // Case-sensitive substring tests; a blank fingerprint above counts as a real device.
            return fingerPrint.Contains("vbox")
                    || fingerPrint.Contains("generic")
                    || fingerPrint.Contains("vsemu");
        }

        public static Boolean ShowAlertAndCloseIfRunOnEmulator(Activity activity)
        {
            Boolean result = IsRunOnEmulator();
            if (result)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(activity);

                builder.SetTitle("Niezgodne urządzenie");
                builder.SetMessage("Wykryto emulator.\nZainstaluj aplikację na urządzeniu.");
                builder.SetPositiveButton("Wyjdź", (o, e)=> activity.Finish());
                // Not cancelable, so back presses and outside taps leave it open and the button's
                // Finish is the only way out.
                builder.SetCancelable(false);
                builder.Create().Show();
            }
            return result;
        }
    }
}

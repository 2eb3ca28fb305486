// Stand-in for the phone: starts the stand-in servers, points the app's server settings at them,
// creates the brand's Welralin.MainActivity and starts it as Android would (create, start, resume;
// the game is activated, then makes its views on the first frame), runs the app loop and prints the
// screen (and the phone requests the app made, "Platform: ...") after each command read from
// standard input:
//   tap <Id> | doubletap <Id> | hold <Id> | type <Id> <text> | back | wait <seconds> | screen | quit
//   finger ok|wrong (the enrolled finger or another one on the sensor)
//   type DatePicker <dd.MM.yyyy> | type TimePicker <HH:mm> (the phone's own picker the app opened:
//   the user's choice and OK; back closes it without one)
//   background | foreground (the user leaves the app and comes back: the activity pauses and
//   stops, then restarts and resumes; the app loop stands still in between)
//   rotate [portrait|landscape] (the phone turned: the screen's width and height swap)
//   pinch <Id> <factor> (two fingers move apart, factor > 1, or together) | drag <Id> <fraction>
//   (one finger moves across the view by this fraction of its width on the screen, negative to
//   the left: a pan, a swipe)
// An <Id> shared by several views (list rows) is named Id#1, Id#2, ... in screen order, as the
// screen prints at the end of their lines.
//   notifications (list the phone's notifications) | notification <n> (tap the n-th, from 1)
// quit, the app closing itself or the end of the commands leave the app as Android does: the
// activity pauses, stops and is destroyed.
// A chart and a connection status are printed with what they would draw (ChartScreen,
// ProviderStatusScreen). The screen goes to standard output,
// the app's and the host's logs to standard error. The app's storage is a new folder for each run,
// or the folder WELRALIN_HOST_STORAGE names, which is kept (a second run then starts as the app
// would after a restart; the key store's keys are kept in its KeyStore folder, the mail sink's
// mails in Mails, what the users did on the trading stand-in and the alerts cloud in Tallelio and
// Alerts).
// WELRALIN_HOST_FINGERPRINT=1 makes it a phone with a fingerprint sensor and an enrolled finger.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Support.V4.Hardware.Fingerprint;
using Microsoft.Xna.Framework;
using Sitana.Framework.IO;
using Sitana.Framework.Ui.Core;

namespace Host
{
    public static class Program
    {
        const float FrameTime = 1 / 30f;
        const double SettleSeconds = 0.5;

        static readonly string[] Brands = { "Tornera", "Norsavan" };

        // The activity is resumed (in the foreground): the app loop runs only then.
        static bool _resumed;

        public static int Main(string[] args)
        {
            string brand = args.Length == 1 ? Array.Find(Brands, b => string.Equals(b, args[0], StringComparison.OrdinalIgnoreCase)) : null;
            if (brand == null)
            {
                Console.Error.WriteLine("usage: Host Tornera|Norsavan  (commands on standard input)");
                return 2;
            }

            TextWriter screen = Console.Out;
            AppMain.ScreenValueOf = view => ChartScreen.Text(view) ?? ProviderStatusScreen.Text(view);
            Console.SetOut(Console.Error);
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            string keptStorage = Environment.GetEnvironmentVariable("WELRALIN_HOST_STORAGE");
            IsolatedStorageManager.RootFolder = keptStorage ?? Path.Combine(Path.GetTempPath(), "welralin-host-" + Guid.NewGuid().ToString("N"));
            // The phone's key store keeps the app's keys until the app is removed.
            Java.Security.KeyStore.Folder = Path.Combine(IsolatedStorageManager.RootFolder, "KeyStore");

            if (Environment.GetEnvironmentVariable("WELRALIN_HOST_FINGERPRINT") == "1")
            {
                var sensor = FingerprintManagerCompat.From(null);
                sensor.IsHardwareDetected = sensor.HasEnrolledFingerprints = true;
            }

            using (var servers = ServerSettings.Start(brand))
            {
                try
                {
                    Activity activity = CreateActivity(brand);
                    // A push for this phone's token goes to the app's own messaging service.
                    servers.Fcm.Delivered += (token, data) =>
                    {
                        if (token == Firebase.Iid.FirebaseInstanceId.Instance.Token)
                            new RemoteNotifications.NomGcmListenerService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
                    };
                    Sitana.Framework.Platform.CurrentActivity = activity;
                    activity.PerformCreate();
                    ServerSettings.PointApp(brand);
                    Foreground(activity, false);
                    Run(activity, screen);
                    Background(activity);
                    activity.PerformDestroy();
                }
                finally
                {
                    if (keptStorage == null)
                        try { Directory.Delete(IsolatedStorageManager.RootFolder, true); } catch (IOException) { }
                }
            }
            return 0;
        }

        // Both brand modules declare Welralin.MainActivity, so it is looked up in the brand's assembly.
        static Activity CreateActivity(string brand)
        {
            Assembly app = Assembly.Load(brand == "Tornera" ? "Welralin.ZalviZa" : "Welralin.FenveTec");
            // The app names its activity "Welralin.MainActivity,Welralin" (its intents): the brand's.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => new AssemblyName(e.Name).Name == "Welralin" ? app : null;
            return (Activity)Activator.CreateInstance(app.GetType("Welralin.MainActivity", true));
        }

        static void Run(Activity activity, TextWriter screen)
        {
            var commands = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    commands.Add(line);
                commands.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Frames(SettleSeconds);
            int shownRequests = Sitana.Framework.Platform.Requests.Count;
            while (!AppMain.Current.IsClosed)
            {
                // The app keeps running while it waits for the next command.
                string line;
                while (!commands.TryTake(out line, 10))
                {
                    if (commands.IsCompleted)
                        return;
                    Frames(FrameTime);
                }

                string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // An id with spaces is written in quotes: type "RSI (10)0" 20
                int quote = line.IndexOf('"'), end = quote < 0 ? -1 : line.IndexOf('"', quote + 1);
                if (parts.Length > 1 && parts[1].StartsWith("\"") && end > 0)
                {
                    string id = line.Substring(quote + 1, end - quote - 1), text = line.Substring(end + 1).Trim();
                    parts = text.Length > 0 ? new[] { parts[0], id, text } : new[] { parts[0], id };
                }
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;
                if (parts[0] == "quit")
                    break;
                if (!Execute(activity, parts))
                    Console.Error.WriteLine("host: cannot do '{0}'", line.Trim());

                screen.WriteLine("--- " + line.Trim());
                screen.Write(AppMain.Current.ScreenText());
                if (parts[0] == "notifications")
                    foreach (var shown in Notifications(activity))
                        screen.WriteLine("Notification: {0}: {1}", shown.Title, shown.Text);
                Dialog picker = ShownPicker(activity);
                if (picker is DatePickerDialog date)
                    screen.WriteLine("DatePickerDialog #DatePicker: {0:00}.{1:00}.{2}", date.DatePicker.DayOfMonth, date.DatePicker.Month + 1, date.DatePicker.Year);
                else if (picker is TimePickerDialog time)
                    screen.WriteLine("TimePickerDialog #TimePicker: {0:00}:{1:00}", time.Picker.Hour, time.Picker.Minute);
                // What the app asked the phone to do (open a page, play a video, ...) since the last command.
                var requests = Sitana.Framework.Platform.Requests;
                for (; shownRequests < requests.Count; shownRequests++)
                    screen.WriteLine("Platform: " + requests[shownRequests]);
                screen.Flush();
            }
        }

        static bool Execute(Activity activity, string[] parts)
        {
            bool done;
            switch (parts[0])
            {
                case "tap" when parts.Length == 2:
                    done = AppMain.Current.Tap(parts[1]);
                    break;
                case "doubletap" when parts.Length == 2:
                    done = AppMain.Current.DoubleTap(parts[1]);
                    break;
                case "hold" when parts.Length == 2:
                    done = AppMain.Current.Hold(parts[1]);
                    break;
                case "type" when parts.Length == 3 && parts[1] == "DatePicker" && ShownPicker(activity) is DatePickerDialog date
                        && DateTime.TryParseExact(parts[2], "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime day):
                    date.Pick(day.Year, day.Month - 1, day.Day);
                    done = true;
                    break;
                case "type" when parts.Length == 3 && parts[1] == "TimePicker" && ShownPicker(activity) is TimePickerDialog time
                        && TimeSpan.TryParseExact(parts[2], "hh\\:mm", null, out TimeSpan hour):
                    time.Pick(hour.Hours, hour.Minutes);
                    done = true;
                    break;
                case "type" when parts.Length >= 2:
                    done = AppMain.Current.Type(parts[1], parts.Length == 3 ? parts[2] : string.Empty);
                    break;
                case "back" when parts.Length == 1 && ShownPicker(activity) is Dialog picker:
                    picker.Cancel();
                    done = true;
                    break;
                case "back" when parts.Length == 1:
                    activity.OnBackPressed();
                    done = true;
                    break;
                case "wait" when parts.Length == 2 && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds):
                    Frames(seconds);
                    return true;
                case "finger" when parts.Length == 2 && (parts[1] == "ok" || parts[1] == "wrong"):
                    done = parts[1] == "ok" ? FingerprintManagerCompat.From(null).Succeed() : FingerprintManagerCompat.From(null).Reject();
                    break;
                case "screen" when parts.Length == 1:
                case "notifications" when parts.Length == 1:
                    return true;
                case "rotate" when parts.Length == 1 || parts[1] == "portrait" || parts[1] == "landscape":
                    Point size = AppMain.Current.ScreenSize;
                    if (parts.Length == 1 || (parts[1] == "landscape") != (size.X > size.Y))
                        AppMain.Current.SetScreenSize(size.Y, size.X);
                    done = true;
                    break;
                case "pinch" when parts.Length == 3 && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float factor):
                    done = AppMain.Current.Fingers(parts[1], (0.4f, 0.5f - 0.1f * factor), (0.6f, 0.5f + 0.1f * factor));
                    break;
                case "drag" when parts.Length == 3 && float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float across):
                    done = AppMain.Current.Fingers(parts[1], (0.5f, 0.5f + across));
                    break;
                case "notification" when parts.Length == 2 && int.TryParse(parts[1], out int n) && n >= 1 && n <= Notifications(activity).Length:
                    // Android hands the tapped notification's intent to the activity and brings it back.
                    activity.PerformNewIntent(Notifications(activity)[n - 1].ContentIntent.Intent);
                    if (!_resumed)
                        Foreground(activity, true);
                    done = true;
                    break;
                case "background" when parts.Length == 1 && _resumed:
                    Background(activity);
                    return true;
                case "foreground" when parts.Length == 1 && !_resumed:
                    Foreground(activity, true);
                    done = true;
                    break;
                default:
                    return false;
            }
            Frames(SettleSeconds);
            return done;
        }

        static Notification[] Notifications(Activity activity) => ((NotificationManager)activity.GetSystemService(Android.Content.Context.NotificationService)).GetActiveNotifications();

        // The date or time picker the app opened over its screen, if one is showing.
        static Dialog ShownPicker(Activity activity) =>
            System.Linq.Enumerable.LastOrDefault(activity.FragmentManager.Fragments, f => f.Dialog is DatePickerDialog || f.Dialog is TimePickerDialog)?.Dialog;

        static void Foreground(Activity activity, bool restart)
        {
            if (restart)
                activity.PerformRestart();
            activity.PerformStart();
            activity.PerformResume();
            _resumed = true;
        }

        static void Background(Activity activity)
        {
            if (!_resumed)
                return;
            _resumed = false;
            activity.PerformPause();
            activity.PerformStop();
        }

        // Runs the app loop for the given time, a frame each FrameTime (while the activity is resumed).
        static void Frames(double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                if (_resumed)
                    AppMain.Current.Update(FrameTime);
                Thread.Sleep((int)(FrameTime * 1000));
            }
            while (clock.Elapsed.TotalSeconds < seconds && !AppMain.Current.IsClosed);
        }
    }
}

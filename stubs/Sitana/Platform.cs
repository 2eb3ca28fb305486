// Stand-in for the Sitana framework's Platform class (the phone services it wraps), headless:
// requests to open a page, a video or a file, or to keep the screen on, are only recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Sitana.Framework.IO;

namespace Sitana.Framework
{
    public static class Platform
    {
        private static readonly List<string> _requests = new List<string>();
        private static string _uniqueDeviceId;
        private static string _currentVersion;

        /// <summary>The running activity; set by the host when it creates the app's activity.</summary>
        public static global::Android.App.Activity CurrentActivity { get; set; }

        public static global::Android.App.Activity MainActivity() => CurrentActivity;

        /// <summary>The app's main assembly (default: the entry assembly); settable by the host.</summary>
        public static Assembly MainAssembly { get; set; } = Assembly.GetEntryAssembly();

        /// <summary>The app version, "major.minor.build" of MainAssembly unless the host sets it.</summary>
        public static string CurrentVersion
        {
            get { return _currentVersion ?? MainAssembly?.GetName().Version?.ToString(3); }
            set { _currentVersion = value; }
        }

        public static string DeviceName => Environment.MachineName;

        /// <summary>An id made once per storage folder and kept in it (file "DeviceId").</summary>
        public static string UniqueDeviceId
        {
            get
            {
                lock (_requests)
                {
                    if (_uniqueDeviceId == null)
                    {
                        using (var storage = new IsolatedStorageManager())
                        {
                            if (storage.FileExists("DeviceId"))
                            {
                                using (var reader = new StreamReader(storage.OpenFile("DeviceId", OpenFileMode.Read)))
                                    _uniqueDeviceId = reader.ReadToEnd().Trim();
                            }
                            else
                            {
                                _uniqueDeviceId = Guid.NewGuid().ToString("N");
                                using (var writer = new StreamWriter(storage.OpenFile("DeviceId", OpenFileMode.Create)))
                                    writer.Write(_uniqueDeviceId);
                            }
                        }
                    }
                    return _uniqueDeviceId;
                }
            }
        }

        /// <summary>What the app asked the phone to do, oldest first, e.g. "OpenWebsite https://...".</summary>
        public static IReadOnlyList<string> Requests
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        public static void OpenWebsite(string url) => Record("OpenWebsite " + url);

        public static void PlayVideo(string url, bool local) => Record("PlayVideo " + url);

        public static void PlayYoutubeVideo(string id) => Record("PlayYoutubeVideo " + id);

        public static void DownloadAndOpenFile(string url) => Record("DownloadAndOpenFile " + url);

        public static void DisableLock(bool disable) => Record("DisableLock " + disable);

        public static void NotifyOrientationChange() => Record("NotifyOrientationChange");

        private static void Record(string request)
        {
            lock (_requests)
                _requests.Add(request);
        }
    }
}

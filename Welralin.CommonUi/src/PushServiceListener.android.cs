/*
 * Obtains the device's Firebase push token, hands it to the cloud service and asks for
 * notification permission on newer Android versions. Init registers the shared listener on the
 * instance-ID request; on success the token is read from the result and passed to RefreshToken.
 * RefreshToken stores it under a lock, sets platform and push token on CloudService and subscribes
 * to the global topic once. AskForPermission stands apart and needs only an activity.
 */
using Android.App;
using Android.Gms.Tasks;
using Firebase.Iid;
using Firebase.Messaging;
using Java.Lang;
using System;
using AlertsModule.DataObjects;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi
{
    public class PushServiceListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
    {
        static PushServiceListener _instance = null;
        public static PushServiceListener Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PushServiceListener();
                }
                return _instance;
            }
        }

        string _token = null;

        public string Token
        {
            get
            {
                lock (_locker)
                {
                    return _token;
                }
            }
        }

        bool _isSubscribed = false;
        public static void Init(Activity mainActivity)
        {
            // Passing the activity ties the success callback to that activity's lifecycle.
            FirebaseInstanceId.Instance.GetInstanceId().AddOnSuccessListener(mainActivity, PushServiceListener.Instance);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            try
            {
                // The token is read by calling the Java getToken method through reflection; any
                // failure is logged and leaves the stored token unchanged.
                string token = result.Class.GetMethod("getToken").Invoke(result).ToString();
                RefreshToken(token);
            }
            catch (System.Exception e)
            {
                Android.Util.Log.Error("PushServiceListener", "In OnSuccess method occurs error in result translation to token");
            }
        }

        public void OnFailure(Java.Lang.Exception e)
        {
            Android.Util.Log.Error("PushServiceListener", "The Firebase initialization return a exception (" + e.Message + ") ");
        }

        public void RefreshToken(string token)
        {          
            // Null or empty tokens are only logged, so an earlier token stays in place.
            if(!string.IsNullOrEmpty(token))
            {
                lock (_locker)
                {
                    _token = token;

                    Android.Util.Log.Info("PushServiceListener", "Firebase Registration Token: " + _token);
                    Singleton<CloudService>.Instance.Platform = OsPlatform.Android;
                    Singleton<CloudService>.Instance.PushToken = _token;
                    // Checked under the same lock, so repeated refreshes subscribe to the topic
                    // just once per instance.
                    if (!_isSubscribed)
                    {
                        FirebaseMessaging.Instance.SubscribeToTopic("global");
                        _isSubscribed = true;
                    }
                }
            }else
            {
                Android.Util.Log.Info("PushServiceListener", "RefreshToken: Token empty");
            }
        }

        object _locker = new object();

        public static void AskForPermission(Activity currentActivity)
        {
            // The POST_NOTIFICATIONS runtime permission exists only from API 33; older versions
            // return without asking.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
            {
                var permissions = new string[] { Android.Manifest.Permission.PostNotifications };

                if (currentActivity.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
                {
                    // The outcome arrives on the activity's permission-result callback with this
                    // request code.
                    currentActivity.RequestPermissions(permissions, 2023);
                }
            }
        }

    }
}

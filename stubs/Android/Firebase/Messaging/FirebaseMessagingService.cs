// Stand-in for Firebase: com.google.firebase.messaging.FirebaseMessagingService. The host or a
// test delivers tokens and messages by calling OnNewToken and OnMessageReceived.
using Android.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

// Stand-in for Firebase: com.google.firebase.messaging.FirebaseMessaging (topics kept locally; the
// returned task stays pending, as there is no messaging server).
using System.Collections.Generic;
using Android.Gms.Tasks;

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The topics subscribed to.</summary>
        public ISet<string> Topics { get; } = new HashSet<string>();

        public Task SubscribeToTopic(string topic)
        {
            lock (Topics)
                Topics.Add(topic);
            return new Task();
        }
    }
}

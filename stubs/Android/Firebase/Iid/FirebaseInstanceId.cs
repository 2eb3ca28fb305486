// Stand-in for Firebase: com.google.firebase.iid.FirebaseInstanceId. The instance id task is
// complete from the start, with this install's id and registration token, as Firebase hands them
// out once the phone is online.
using System;
using Android.Gms.Tasks;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private readonly Task _instanceId = new Task();

        public FirebaseInstanceId() { _instanceId.SetResult(new InstanceIdResult(Guid.NewGuid().ToString("N"), Token)); }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The registration token the messaging service delivers to.</summary>
        public string Token { get; } = "fcm-" + Guid.NewGuid().ToString("N");

        public Task GetInstanceId() => _instanceId;
    }
}

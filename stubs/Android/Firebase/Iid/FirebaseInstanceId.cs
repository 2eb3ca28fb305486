// Stand-in for Firebase: com.google.firebase.iid.FirebaseInstanceId. The instance id task stays
// pending until the host or a test completes it with an InstanceIdResult.
using Android.Gms.Tasks;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private readonly Task _instanceId = new Task();

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public Task GetInstanceId() => _instanceId;
    }
}

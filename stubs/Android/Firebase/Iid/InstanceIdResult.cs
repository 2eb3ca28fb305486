// Stand-in for Firebase: the result of FirebaseInstanceId.getInstanceId() (read by reflection, getToken).
namespace Firebase.Iid
{
    public class InstanceIdResult : Java.Lang.Object
    {
        public InstanceIdResult(string id, string token)
        {
            Id = id;
            Token = token;
        }

        public string Id { get; }

        public string Token { get; }
    }
}

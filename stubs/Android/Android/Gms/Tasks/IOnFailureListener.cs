// Stand-in for Google Play services: com.google.android.gms.tasks.OnFailureListener.
namespace Android.Gms.Tasks
{
    public interface IOnFailureListener
    {
        void OnFailure(Java.Lang.Exception e);
    }
}

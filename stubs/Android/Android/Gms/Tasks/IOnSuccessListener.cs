// Stand-in for Google Play services: com.google.android.gms.tasks.OnSuccessListener.
namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }
}

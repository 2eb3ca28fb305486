// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
namespace Sitana.Framework.Misc
{
    public interface ICacheClient
    {
        void ImageUpdated();
    }
}

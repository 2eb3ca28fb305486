// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
namespace Sitana.Framework.Ui.Views
{
    public interface IIndexedElement
    {
        int Count { get; }
    }
}

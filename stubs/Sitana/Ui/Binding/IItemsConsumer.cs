// Stand-in for the Sitana framework's bindable item lists, headless: a thread-safe list that tells
// its consumers (list views) about every change.
namespace Sitana.Framework.Ui.Binding
{
    public interface IItemsConsumer
    {
        void Added(object item, int index);
        void Removed(object item);
        void RemovedAll();
        void Recalculate();
    }
}

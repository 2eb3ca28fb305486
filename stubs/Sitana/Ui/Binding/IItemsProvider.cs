// Stand-in for the Sitana framework's bindable item lists, headless: a thread-safe list that tells
// its consumers (list views) about every change.
using System;

namespace Sitana.Framework.Ui.Binding
{
    public interface IItemsProvider
    {
        int Count { get; }
        object ElementAt(int index);
        T Find<T>(Predicate<T> predicate);
        void Subscribe(IItemsConsumer consumer);
        void Unsubscribe(IItemsConsumer consumer);
    }
}

// Stand-in for the Sitana framework's bindable item lists, headless: a thread-safe list that tells
// its consumers (list views) about every change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sitana.Framework.Ui.Binding
{
    public class ItemsList<T> : IItemsProvider
    {
        readonly List<T> _items = new List<T>();
        readonly List<IItemsConsumer> _consumers = new List<IItemsConsumer>();

        public int Count { get { lock (this) return _items.Count; } }
        public T this[int index] { get { lock (this) return _items[index]; } }

        object IItemsProvider.ElementAt(int index) => this[index];

        TT IItemsProvider.Find<TT>(Predicate<TT> predicate)
        {
            lock (this) return _items.OfType<TT>().FirstOrDefault(i => predicate(i));
        }

        public void Subscribe(IItemsConsumer consumer) { lock (_consumers) if (!_consumers.Contains(consumer)) _consumers.Add(consumer); }
        public void Unsubscribe(IItemsConsumer consumer) { lock (_consumers) _consumers.Remove(consumer); }

        void Notify(Action<IItemsConsumer> action)
        {
            IItemsConsumer[] consumers;
            lock (_consumers) consumers = _consumers.ToArray();
            foreach (var c in consumers) action(c);
        }

        public void Add(T item)
        {
            int index;
            lock (this) { _items.Add(item); index = _items.Count - 1; }
            Notify(c => c.Added(item, index));
        }

        public void Insert(int index, T item)
        {
            lock (this) _items.Insert(index, item);
            Notify(c => c.Added(item, index));
        }

        public bool Remove(T item)
        {
            bool removed;
            lock (this) removed = _items.Remove(item);
            if (removed) Notify(c => c.Removed(item));
            return removed;
        }

        public void RemoveAt(int index)
        {
            T item;
            lock (this) { item = _items[index]; _items.RemoveAt(index); }
            Notify(c => c.Removed(item));
        }

        public bool RemoveFirstIf(Predicate<T> predicate, Action<T> action = null)
        {
            T item;
            lock (this)
            {
                int index = _items.FindIndex(predicate);
                if (index < 0) return false;
                item = _items[index];
                _items.RemoveAt(index);
            }
            action?.Invoke(item);
            Notify(c => c.Removed(item));
            return true;
        }

        public void Clear()
        {
            lock (this) _items.Clear();
            Notify(c => c.RemovedAll());
        }

        public void SetItems(IEnumerable<T> items)
        {
            lock (this) { _items.Clear(); _items.AddRange(items); }
            Notify(c => c.Recalculate());
        }

        public void Sort(Comparison<T> comparison)
        {
            lock (this) _items.Sort(comparison);
            Notify(c => c.Recalculate());
        }

        public bool Contains(T item) { lock (this) return _items.Contains(item); }
        public int IndexOf(T item) { lock (this) return _items.IndexOf(item); }
        public T Find(Predicate<T> predicate) { lock (this) return _items.Find(predicate); }
        public T Last() { lock (this) return _items.Last(); }

        public void ForEach(Action<T> action)
        {
            T[] copy;
            lock (this) copy = _items.ToArray();
            foreach (T item in copy) action(item);
        }

        public bool DoOnFirst(Predicate<T> predicate, Action<T> action)
        {
            T item = default(T);
            bool found;
            lock (this)
            {
                int index = _items.FindIndex(predicate);
                found = index >= 0;
                if (found) item = _items[index];
            }
            if (found) action(item);
            return found;
        }
    }
}

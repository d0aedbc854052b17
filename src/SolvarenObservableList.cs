/*
 * Keeps a list and calls every registered listener with the list after each mutating call, and
 * once when a listener is added. Listeners receive the live internal list, not a snapshot, so a
 * reference kept by a listener shows later changes. AddItem, Clear and AddFrom notify even when
 * nothing changed (for example, Clear on an empty list); RemoveItem notifies only if an item was
 * actually removed.
 */
using System;
using System.Collections.Generic;

namespace BelbeVo
{
    /// <summary>
    /// List whose listeners get the whole list after every change, and once when they are added.
    /// </summary>
    public class SolvarenObservableList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly List<Action<IReadOnlyList<T>>> _stateListeners = new List<Action<IReadOnlyList<T>>>();

        public IReadOnlyList<T> Items => _items;

        public void AddItem(T item)
        {
            _items.Add(item);
            NotifyListHasChanged();
        }

        public void RemoveItem(T item)
        {
            if (_items.Remove(item))
                NotifyListHasChanged();
        }

        public void Clear()
        {
            _items.Clear();
            NotifyListHasChanged();
        }

        public void AddFrom(IEnumerable<T> items)
        {
            _items.AddRange(items);
            NotifyListHasChanged();
        }

        /// <summary>
        /// Replaces the contents; the source may be this list's own Items.
        /// </summary>
        public void CopyFrom(IReadOnlyList<T> items)
        {
            // The copy is taken before Clear because, when items is this list's own Items, Clear
            // would empty the source and AddRange would then add nothing.
            var copy = new List<T>(items);
            _items.Clear();
            _items.AddRange(copy);
            NotifyListHasChanged();
        }

        public void NotifyListHasChanged()
        {
            // Iterating over an array copy lets a listener add or remove listeners while being
            // notified; looping over the List itself would throw on modification.
            foreach (var listener in _stateListeners.ToArray())
                listener(_items);
        }

        public void AddStateListener(Action<IReadOnlyList<T>> listener)
        {
            _stateListeners.Add(listener);
            listener(_items);
        }

        public void RemoveStateListener(Action<IReadOnlyList<T>> listener)
        {
            _stateListeners.Remove(listener);
        }
    }
}

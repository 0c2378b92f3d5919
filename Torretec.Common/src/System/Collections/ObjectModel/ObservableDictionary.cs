/*
 * Wraps a Dictionary and raises CollectionChanged and indexer PropertyChanged notifications. The
 * single-pair Add, Remove and the indexer setter notify. The bulk Add and both SilentAdd overloads
 * write into the inner dictionary with no event, so bound views only see those values after a
 * later notification. Enumeration and ForEach read the inner dictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace System.Collections.ObjectModel
{
    public class ObservableDictionary<T1, T2> : IEnumerable<KeyValuePair<T1, T2>>, INotifyPropertyChanged
    {
        Dictionary<T1, T2> _baseDictionary;

        public ObservableDictionary()
        {
            _baseDictionary = new Dictionary<T1, T2>();
        }
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Named "Item[key]", as bindings to the indexer expect.
        /// </summary>
        protected void OnItemChanged(T1 key)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[" + key + "]"));
        }

        /// <summary>
        /// Throws on a key already present, but pairs copied before that key stay in. No event is
        /// raised for any copied pair.
        /// </summary>
        public void Add(Dictionary<T1, T2> dict)
        {
            foreach (var key in dict.Keys)
            {
                if (ContainsKey(key))
                    throw new Exception("key already exists: " + key);
                _baseDictionary[key] = dict[key];
            }
        }

        /// <summary>
        /// An existing key goes through the indexer, raising Replace and item notifications, and
        /// then an Add event follows too. A new key raises the item notification and then Add.
        /// </summary>
        public void Add(T1 key, T2 value)
        {
            if (ContainsKey(key))
                this[key] = value;
            else
            {
                _baseDictionary.Add(key, value);
                OnItemChanged(key);
            }

            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value));

        }

        /// <summary>
        /// Overwrites existing keys and raises no event.
        /// </summary>
        public void SilentAdd(Dictionary<T1, T2> dict)
        {
            foreach (var key in dict.Keys)
            {
                _baseDictionary[key] = dict[key];
            }
        }

        public void SilentAdd(T1 key, T2 val)
        {
            _baseDictionary[key] = val;
        }

        public bool ContainsKey(T1 key)
        {
            return _baseDictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns false for an absent key, with no event. Otherwise it raises Remove with the old
        /// value, then the item notification.
        /// </summary>
        public bool Remove(T1 key)
        {
            T2 oldValue;
            if (!_baseDictionary.TryGetValue(key, out oldValue))
                return false;
            _baseDictionary.Remove(key);
            if (CollectionChanged != null)
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldValue));
            OnItemChanged(key);
            return true;
        }

        /// <summary>
        /// Runs over a copy of the keys, so the action may set values through the indexer.
        /// </summary>
        public void ForEach(Action<T1, T2> action)
        {
            foreach (var key in _baseDictionary.Keys.ToList())
                action(key, _baseDictionary[key]);
        }

        public IEnumerator<KeyValuePair<T1, T2>> GetEnumerator()
        {
            return _baseDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public T2 this[T1 key]
        {
            get
            {
                return _baseDictionary[key];
            }
            // Setting an absent key adds nothing and raises nothing. Only an existing key is
            // replaced, with a Replace event that carries the new and old values.
            set
            {
                T2 oldValue;
                if (_baseDictionary.TryGetValue(key, out oldValue))
                {
                    _baseDictionary[key] = value;
                    if (CollectionChanged != null)
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldValue));
                    OnItemChanged(key);
                }
            }
        }
    }
}

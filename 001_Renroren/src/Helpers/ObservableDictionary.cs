/*
 * A Dictionary wrapped so that bindings see its changes. Every change goes through Add, Remove,
 * Clear or the indexer setter, which update the inner dictionary first and then raise
 * CollectionChanged with the affected pair, followed by PropertyChanged for the members that
 * changed. Add and Remove also raise Count, Keys, Values and Item[]; a replace raises only Item[]
 * and Values, because the count and keys stay the same. Reads go straight to the inner dictionary
 * and raise nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Renroren.Helpers
{
    /// <summary>
    /// A dictionary that tells bound views when it changes. Reading a missing key gives the default value
    /// (e.g. no validation error for that field) instead of throwing.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// The property name bindings listen to for changes read through the indexer.
        /// </summary>
        private const string IndexerName = "Item[]";

        private readonly Dictionary<TKey, TValue> _dictionary;

        public ObservableDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// The entries are copied, so later changes to the source are neither seen nor announced.
        /// </summary>
        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            // A missing key gives default(TValue), e.g. null for the string messages, where
            // Dictionary would throw KeyNotFoundException.
            get { return _dictionary.TryGetValue(key, out var value) ? value : default(TValue); }
            set
            {
                // An existing key is a Replace carrying both the new and the old pair; a new key
                // goes through Add, so it is announced as an addition.
                if (_dictionary.TryGetValue(key, out var oldValue))
                {
                    _dictionary[key] = value;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
                    OnPropertyChanged(IndexerName);
                    OnPropertyChanged(nameof(Values));
                }
                else
                {
                    Add(key, value);
                }
            }
        }

        /// <summary>
        /// Keys and Values are the inner dictionary's live collections, not copies.
        /// </summary>
        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate or null key before any event is raised, so a
            // failed add announces nothing.
            _dictionary.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value)));
            OnCountChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // The value is read before removal so the Remove event can carry the whole pair; a
            // missing key returns false and raises nothing.
            if (!_dictionary.TryGetValue(key, out var value))
            {
                return false;
            }

            _dictionary.Remove(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value)));
            OnCountChanged();
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // The pair is removed only when the key is present with an equal value; a key holding
            // another value stays.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            // Clearing an empty dictionary raises no events.
            if (_dictionary.Count == 0)
            {
                return;
            }

            _dictionary.Clear();
            // Reset carries no items, so listeners must read the whole collection again.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnCountChanged();
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCountChanged()
        {
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged(IndexerName);
            OnPropertyChanged(nameof(Keys));
            OnPropertyChanged(nameof(Values));
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

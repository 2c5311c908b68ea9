using System;
using System.Collections;
using Licensing.Verification;

namespace HardwareIdentity
{
    internal sealed partial class IniFile
    {
        /// <summary>
        /// The hash table answers lookups; the list keeps the entries in insertion order.
        /// </summary>
        internal sealed partial class OrderedHashtable
        {
            /// <summary>
            /// Both collections must always hold the same entries; every method that changes one
            /// also changes the other.
            /// </summary>
            public OrderedHashtable()
            {
                this.hashIndex = new Hashtable();
                this.entryList = new ArrayList();
            }

            /// <summary>
            /// Linear scan of the list using Key.Equals, so it is O(n) and returns -1 when the key
            /// is absent.
            /// </summary>
            public int IndexOfKey(object key)
            {
                for (int i = 0; i < this.entryList.Count; i++)
                {
                    if (((DictionaryEntry)this.entryList[i]).Key.Equals(key))
                    {
                        return i;
                    }
                }

                return -1;
            }

            internal static object LookupMessage(int id)
            {
                return LicenseValidator.DecryptString(id);
            }

            /// <summary>
            /// A key already present throws ArgumentException, as Hashtable does.
            /// </summary>
            public void Add(object key, object value)
            {
                // Hashtable.Add runs first, so a duplicate key throws before the list gets an
                // entry and the two stay in step.
                this.hashIndex.Add(key, value);
                this.entryList.Add(new DictionaryEntry(key, value));
            }

            public void Remove(object key)
            {
                // An absent key is ignored; a present one is always in the list too, so IndexOfKey
                // never gives -1 here.
                if (this.hashIndex.Contains(key))
                {
                    this.hashIndex.Remove(key);
                    this.entryList.RemoveAt(IndexOfKey(key));
                }
            }

            public bool Contains(object key)
            {
                return this.hashIndex.Contains(key);
            }

            public void Clear()
            {
                this.hashIndex.Clear();
                this.entryList.Clear();
            }

            public void CopyTo(Array array, int index)
            {
                // Copies DictionaryEntry values in insertion order, not the hash table's order.
                this.entryList.CopyTo(array, index);
            }

            public IDictionaryEnumerator GetEnumerator()
            {
                // Enumerates the list, so changing the table during enumeration makes the
                // ArrayList enumerator throw.
                return new Enumerator(this.entryList.GetEnumerator());
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Walks the entries in insertion order.
            /// </summary>
            private sealed class Enumerator : IDictionaryEnumerator
            {
                private readonly IEnumerator entries;

                public Enumerator(IEnumerator entries)
                {
                    this.entries = entries;
                }

                public DictionaryEntry Entry { get { return (DictionaryEntry)this.entries.Current; } }
                public object Key { get { return Entry.Key; } }
                public object Value { get { return Entry.Value; } }
                public object Current { get { return Entry; } }

                public bool MoveNext()
                {
                    return this.entries.MoveNext();
                }

                public void Reset()
                {
                    this.entries.Reset();
                }
            }
        }
    }
}

/*
 * Holds built SELECT statements keyed by string, in one shared instance. Instance creates that
 * instance lazily under a static Mutex. Every member that touches the dictionary then locks the
 * per-instance locker, so callers on different threads work on one map. Stored StringBuilder
 * objects are handed out by reference, so a caller that edits one changes what the cache holds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace ZALNOMEX.LightOne.Cache
{
    internal sealed class SelectQueryCache : ICollection<KeyValuePair<String, StringBuilder>>
    {
        private static Mutex mutex = new Mutex();
        private Object locker;
        private Dictionary<String, StringBuilder> queries;

        [System.Runtime.CompilerServices.IndexerName("GetItem")]
        public StringBuilder this[String key]
        {
            // A missing key throws KeyNotFoundException from the dictionary, so callers check
            // Contains first.
            get { lock (locker) return queries[key]; }
        }

        private SelectQueryCache()
        {
            this.locker = new Object();
            this.queries = new Dictionary<string, StringBuilder>();
        }

        private static SelectQueryCache instance;
        /// <summary>
        /// The check and the creation both run while the mutex is held, so two first callers cannot
        /// each build an instance. The constructor is private, so this is the only way to obtain
        /// the cache.
        /// </summary>
        public static SelectQueryCache Instance()
        {
            try
            {
                mutex.WaitOne();

                if (instance == null)
                    instance = new SelectQueryCache();

                return instance;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public bool Contains(String key)
        {
            lock (locker)
            {
                return queries.ContainsKey(key);
            }
        }

        public void Add(KeyValuePair<String, StringBuilder> item)
        {
            lock (locker)
            {
                // A key already present makes Dictionary.Add throw ArgumentException.
                queries.Add(item.Key, item.Value);
            }
        }

        public void Clear()
        {
            lock (locker)
            {
                queries.Clear();
            }
        }

        /// <summary>
        /// Matches on the key alone and ignores the value in item, as Remove also does.
        /// </summary>
        public bool Contains(KeyValuePair<String, StringBuilder> item)
        {
            lock (locker)
            {
                return queries.ContainsKey(item.Key);
            }
        }

        public void CopyTo(KeyValuePair<String, StringBuilder>[] array, int arrayIndex)
        {
            lock (locker)
            {
                List<KeyValuePair<String, StringBuilder>> temp = new List<KeyValuePair<string, StringBuilder>>();

                lock (queries)
                {
                    // Keys and Values of one unchanged dictionary enumerate in the same order, so
                    // keys[i] pairs with values[i]. The pairs are staged in temp so the caller's
                    // array is filled by one List.CopyTo, which throws if the array lacks room
                    // from arrayIndex.
                    String[] keys = new string[queries.Keys.Count];
                    queries.Keys.CopyTo(keys, 0);

                    StringBuilder[] values = new StringBuilder[queries.Values.Count];
                    queries.Values.CopyTo(values, 0);

                    for (Int32 i = 0; i < keys.Length; i++)
                        temp.Add(new KeyValuePair<String, StringBuilder>(keys[i], values[i]));
                }

                temp.CopyTo(array, arrayIndex);
            }
        }

        public void CopyTo(KeyValuePair<String, StringBuilder>[] array)
        {
            CopyTo(array, 0);
        }

        public int Count
        {
            get { lock (locker) return queries.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(KeyValuePair<String, StringBuilder> item)
        {
            lock (locker)
            {
                return queries.Remove(item.Key);
            }
        }

        public IEnumerator<KeyValuePair<String, StringBuilder>> GetEnumerator()
        {
            lock (locker)
            {
                return new List<KeyValuePair<String, StringBuilder>>(queries).GetEnumerator(); // a copy, read outside the lock
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (locker)
            {
                return new List<KeyValuePair<String, StringBuilder>>(queries).GetEnumerator();
            }
        }

    }
}

/*
 * Keeps InternalObj templates keyed by FullClassName in a static dictionary, so every instance of
 * the class reads and writes the same map. The indexer hands back the result of Clone rather than
 * the stored template, while Add, Remove and enumeration work on the stored objects themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ZALNOMEX.LightOne.Cache
{
    internal sealed class VoidInternalObjCache : ICollection<InternalObj>
    {
        private static Dictionary<String, InternalObj> structures;

        [System.Runtime.CompilerServices.IndexerName("GetItem")]
        public InternalObj this[String name]
        {
            // A missing name throws KeyNotFoundException, and if Clone returns something other
            // than an InternalObj, the as cast yields null.
            get { return structures[name].Clone() as InternalObj; }
        }

        static VoidInternalObjCache()
        {
            structures = new Dictionary<string, InternalObj>();
        }

        public VoidInternalObjCache()
        {
        }

        // ACTIONS

        public Boolean ContainsKey(String key)
        {
            return structures.ContainsKey(key);
        }

        public void Add(InternalObj item)
        {
            // A second item with the same FullClassName throws ArgumentException.
            structures.Add(item.FullClassName, item);
        }

        public void Clear()
        {
            structures.Clear();
        }

        public Boolean Contains(InternalObj item)
        {
            // Scans the values rather than the keys, so it finds an item only by value equality.
            return structures.ContainsValue(item);
        }

        public void CopyTo(InternalObj[] array, int arrayIndex)
        {
            structures.Values.CopyTo(array, arrayIndex);
        }

        public void CopyTo(InternalObj[] array)
        {
            CopyTo(array, 0);
        }

        public Int32 Count
        {
            get { return structures.Count; }
        }

        public Boolean IsReadOnly
        {
            get { return true; }
        }

        public Boolean Remove(InternalObj item)
        {
            return structures.Remove(item.FullClassName);
        }

        public Boolean Remove(String key)
        {
            return structures.Remove(key);
        }

        public IEnumerator<InternalObj> GetEnumerator()
        {
            return structures.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return structures.Values.GetEnumerator();
        }
    }
}

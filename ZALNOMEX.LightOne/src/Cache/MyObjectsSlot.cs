/*
 * Keeps an identity map from each object's Guid to a WeakReference<MyObject> wrapper, so one id
 * resolves to one stored object. Lookups through the indexer and ContainsKey drop an entry whose
 * wrapper no longer reports IsAlive. Count tallies only live entries, while enumeration yields
 * every stored wrapper, live or not.
 */
using System;
using System.Collections.Generic;

namespace ZALNOMEX.LightOne.Cache
{
    /// <summary>
    /// Cache de objetos, ou, <c>tabela de objetos</c> ou <c>tabela de identidades</c>.
    /// </summary>
    internal sealed class MyObjectsSlot : IEnumerable<WeakReference<MyObject>>, IDisposable
    {
        #region Atributos
        private Dictionary<System.Guid, WeakReference<MyObject>> slot;
        #endregion

        #region Getters e Setters
        /// <summary>
        /// Reading a missing or dead key returns null instead of throwing, and a dead entry is
        /// removed on the way. Writing replaces any existing entry for the key, unlike Add.
        /// </summary>
        public MyObject this[Guid key]
        {
            get
            {
                if (slot.ContainsKey(key) && slot[key].IsAlive)
                    return slot[key].Target;
                
                if (slot.ContainsKey(key))
                    slot.Remove(key);
                return null;
            }
            set
            {
                slot[key] = new WeakReference<MyObject>(value);
            }
        }

        public Int32 Count
        {
            get
            {
                Int32 count = 0;
                // Entries reporting IsAlive false are skipped but not removed, so two stored
                // wrappers with one dead give a Count of 1.
                foreach (WeakReference<MyObject> item in this.slot.Values)
                    if (item.IsAlive)
                        count++;

                return count;
            }
        }

        public Boolean IsReadOnly
        {
            get { return true; }
        }
        #endregion

        #region Constructores e Destructores
        public MyObjectsSlot()
        {
            this.slot = new Dictionary<System.Guid, WeakReference<MyObject>>();
        }

        ~MyObjectsSlot()
        {
            this.slot.Clear();
            this.slot = null;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// A duplicate id makes Dictionary.Add throw, and a null item throws on item.Id; both
        /// exceptions are swallowed and the slot stays unchanged.
        /// </summary>
        public void Add(MyObject item)
        {
            try
            {
                slot.Add(item.Id, new WeakReference<MyObject>(item));
            }
            catch {/* IGNORAR */}
        }

        public void Clear()
        {
            slot.Clear();
        }

        public Boolean Contains(MyObject item)
        {
            return ContainsKey(item.Id);
        }

        public Boolean ContainsKey(System.Guid key)
        {
            if (slot.ContainsKey(key) && slot[key].IsAlive)
                return true;

            if (slot.ContainsKey(key))
                slot.Remove(key);

            return false;
        }

        /// <summary>
        /// Marked obsolete with error set to true, so any call to it fails at compile time.
        /// </summary>
        [Obsolete("Invalid in this class", true)]
        public void CopyTo(MyObject[] array, Int32 arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Removes by id whether or not the entry is still alive, and returns false if the id is
        /// absent.
        /// </summary>
        public Boolean Remove(MyObject item)
        {
            return slot.Remove(item.Id);
        }

        public Boolean RemoveKey(Guid key)
        {
            return slot.Remove(key);
        }
        
        public void Dispose()
        {
            this.slot.Clear();
        }

        /// <summary>
        /// Yields the stored wrappers including dead ones, so the number enumerated can exceed
        /// Count.
        /// </summary>
        public IEnumerator<WeakReference<MyObject>> GetEnumerator()
        {
            return slot.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return slot.Values.GetEnumerator();
        }
        #endregion
    }
}

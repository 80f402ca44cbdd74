/*
 * Caches MyObject instances across transactions in two static dictionaries shared by every cache
 * instance. The strong cache holds entries that expire after their Cacheable LifeTime, and the
 * weak cache lets the GC reclaim its targets. Each instance is bound to a MyDbTransaction whose
 * Slot holds the objects used in that transaction. A read copies a still-valid cached object into
 * the Slot, and the transaction's Commited event pushes Slot objects back into the static caches.
 * Validity is judged by a COUNT query comparing the object's LastPersistence with the stored row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne.Cache
{
    /// <summary>
    /// Represents a specific cache to MyObjects.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
    Justification = "The Singleton pertern needs a coupling, in some ways, in this case coupling with SelectObjectMetadata.")]
    internal sealed class MyObjectsCache : IDisposable
    {
        /// <summary>
        /// The prefix keeps verification queries stored in SelectQueryCache apart from other
        /// queries keyed by the same type name.
        /// </summary>
        private const String PREFIX = "CACHE.";
        /// <summary>
        /// Because these dictionaries are static, entries outlive each cache instance and its
        /// transaction, and the scheduled-removal threads remove entries from strongCache.
        /// </summary>
        private static Dictionary<Guid, MyObject> strongCache = new Dictionary<Guid, MyObject>();
        private static Dictionary<Guid, WeakReference<MyObject>> weakCache = new Dictionary<Guid, WeakReference<MyObject>>();
        /// <summary>
        /// Guards both static dictionaries, which the scheduled-removal threads, the finalizer and
        /// every transaction's cache use at once.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// The latest scheduled-removal thread of each key; an older one leaves the entry alone.
        /// </summary>
        private static Dictionary<Guid, Thread> expiries = new Dictionary<Guid, Thread>();
        /// <summary>
        /// The transaction is set by the constructor and cleared by Dispose.
        /// </summary>
        private MyDbTransaction trx;
        /// <summary>
        /// Indexer
        /// </summary>
        public MyObject this[Guid key]
        {
            // The lookup order is strong cache, then weak cache, then trx.Slot. An entry that the
            // database reports as outdated is removed and yields null without falling through to
            // the Slot. A clone of a valid entry is written into the Slot, replacing any entry with
            // the same key, and returned, so that no transaction edits the cached copy. Any
            // exception, including a key the Slot does not hold, is caught and returns null.
            get
            {
                lock (locker)
                try
                {
                    MyObject clone = null;

                    // Strong Cache First
                    if (strongCache.ContainsKey(key))
                    {
                        // Every cache hit costs a database round trip, because Blurred runs the
                        // verification query.
                        if (!Blurred(strongCache[key]))
                        {
                            clone = strongCache[key].Clone(key);
                        }
                        else
                        {
                            strongCache.Remove(key);
                            return null;
                        }
                    }
                    // Weak Cache Second
                    else if (weakCache.ContainsKey(key))
                    {
                        // IsAlive is checked first because a collected target is null, and Blurred
                        // would fail when it reads null.GetType().
                        if (weakCache[key].IsAlive && !Blurred(weakCache[key].Target))
                        {
                            clone = weakCache[key].Target.Clone(key);
                        }
                        else
                        {
                            weakCache.Remove(key);
                            return null;
                        }
                        GC.KeepAlive(weakCache[key]);
                    }
                    else
                    {
                        // There no exist the a clone in any cache choiced return a clone from trx.Slot.
                        return trx.Slot[key];
                    }
                    if (trx.Slot.ContainsKey(key))
                    {
                        trx.Slot[key] = clone;
                    }
                    else
                    {
                        trx.Slot.Add(clone);
                    }
                    
                    // Return the clone now in trx.Slot related to transaction iVolved
                    return clone;
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trx">A transaction for the cache be related.</param>
        public MyObjectsCache(IDbTransaction trx)
        {
            // Only a MyDbTransaction is accepted, since the cache relies on its Slot and its
            // Commited event. A null transaction throws ArgumentNullException, and any other
            // transaction type throws ArgumentException.
            if (trx == null)
            {
                throw new ArgumentNullException("If passed the transaction don't be null.");
            }
            if (trx is MyDbTransaction)
            {
                this.trx = trx as MyDbTransaction;
                // Subscribing here is what moves objects from the transaction's Slot into the
                // shared caches once it commits.
                this.trx.Commited += new EventHandler(trx_Commited);
            }
            else
            {
                throw new ArgumentException("The real type of transaction shall we MyDbTransaction.");
            }
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~MyObjectsCache()
        {
            // The finalizer prunes weak entries whose targets were collected, as well as any entry
            // keyed by Guid.Empty. The keys are copied first because removing entries while
            // enumerating Keys throws. Every exception is swallowed, both per key and overall.
            lock (locker)
            try
            {
                // Copy the key guids of the weakCache
                Guid[] keys = new Guid[MyObjectsCache.weakCache.Count];
                MyObjectsCache.weakCache.Keys.CopyTo(keys, 0);

                // Enumerate a keys array
                // If the value of the keys have mark Dead, then remove.
                // This operation is simple a better form to working with a weakCache, in the way the array of keys be copied to another memory area.
                foreach (Guid key in keys)
                {
                    try
                    {
                        if (!MyObjectsCache.weakCache[key].IsAlive || key == Guid.Empty)
                        {
                            MyObjectsCache.weakCache.Remove(key);
                        }
                    }
                    catch { }
                }
                keys = null;
            }
            catch { }
        }
        // Verify if the instance of MyObject is still on state...
        private bool NotBlurred(MyObject target)
        {
            if (Blurred(target))
            {
                return false;
            }
            this.ReloadBlurredFields(target);
            return true;
        }
        /// <summary>
        /// Moves the objects of trx.Slot to the caches when the transaction is committed.
        /// </summary>
        private void trx_Commited(object sender, EventArgs e)
        {
            //Enumerate all objects in Slot; a Cacheable object of Weak mode goes to the weak cache
            lock (locker)
            foreach (WeakReference<MyObject> _clone in trx.Slot)
            {
                if (_clone.IsAlive && CacheableAttribute.IsDefined(_clone.Target) && CacheableAttribute.GetDefinedAttribute(_clone.Target.GetType()).Mode == CacheMode.Strong)
                {
                    AddToStrongCache(_clone.Target);
                }
                else if (_clone.IsAlive)
                {
                    AddToWeakCache(_clone.Target.Id, _clone);
                }
            }
        }
        /// <summary>
        /// Add to strong cache
        /// </summary>
        private void AddToStrongCache(MyObject item)
        {
            // A new key stores a clone and schedules its expiry. An existing key is overwritten
            // with a clone too, and its expiry is not rescheduled.
            // Failures are swallowed, so the method never throws.
            lock (locker)
            try
            {
                // Check if an object exists in the item, then update.
                if (strongCache.ContainsKey(item.Id))
                {
                    strongCache[item.Id] = item.Clone(item.Id);
                }
                else
                {
                    strongCache.Add(item.Id, item.Clone(item.Id));
                    ScheduledRemove(item.Id, CacheableAttribute.GetDefinedAttribute(item.GetType()).LifeTime);
                }
            }
            catch { }
        }
        /// <summary>
        /// Either key stores a weak reference to a clone of the target. Exceptions, such as a
        /// collected target, are swallowed.
        /// </summary>
        private void AddToWeakCache(Guid key, WeakReference<MyObject> item)
        {
            lock (locker)
            try
            {
                if (weakCache.ContainsKey(key))
                {
                    weakCache[key] = new WeakReference<MyObject>(item.Target.Clone(key));
                    GC.KeepAlive(item);
                }
                else
                {
                    weakCache.Add(key, new WeakReference<MyObject>(item.Target.Clone(key)));
                }
            }
            catch { }
        }
        /// <summary>
        /// For each MyObject-typed field listed by MetadataReader, an outdated referenced object is
        /// replaced by a fresh copy that Finder loads by Id within the same transaction.
        /// </summary>
        private void ReloadBlurredFields(MyObject clone)
        {
            // Enumerate fields...
            foreach (FieldInfo fieldInfo in MetadataReader.GetMyObjectFields(clone.GetType()))
            {
                if (Blurred((fieldInfo.GetValue(clone) as MyObject)))
                {
                    Finder f = new Finder();
                    fieldInfo.SetValue(clone, f.FindById(fieldInfo.FieldType, ((MyObject)fieldInfo.GetValue(clone)).Id, trx));
                }
            }
        }
        /// <summary>
        /// A value of zero or less means the entry never expires. Each entry gets its own
        /// lowest-priority background thread named after its key. For example, a LifeTime of 30
        /// sleeps 30000 ms before removal. Above 2147483 seconds the unchecked multiplication
        /// wraps, typically to a negative value that Sleep rejects; the exception is caught and the
        /// entry stays.
        /// </summary>
        private void ScheduledRemove(Guid key, Int32 seconds)
        {
            if (seconds > 0)
            {
                Thread task = new Thread(new ParameterizedThreadStart(StrongCacheScheduledRemove));
                task.Name = key.ToString();
                task.IsBackground = true;
                task.Priority = ThreadPriority.Lowest;
                RemoveScheduleArgs threadArgs;
                threadArgs.key = key;
                threadArgs.milliseconds = (seconds * 1000);
                expiries[key] = task;
                task.Start(threadArgs);
            }
        }
        private void StrongCacheScheduledRemove(object removeScheduleArgs)
        {
            try
            {
                Thread.Sleep(((RemoveScheduleArgs)removeScheduleArgs).milliseconds);
                // An entry updated for the same Id during the wait is removed as well, but one
                // removed and added again has a later thread of its own.
                lock (locker)
                    if (expiries[((RemoveScheduleArgs)removeScheduleArgs).key] == Thread.CurrentThread)
                    {
                        MyObjectsCache.strongCache.Remove(((RemoveScheduleArgs)removeScheduleArgs).key);
                        expiries.Remove(((RemoveScheduleArgs)removeScheduleArgs).key);
                    }
            }
            catch { }
        }
        /// <summary>
        /// The item always lands in the Slot. It is copied into the strong or weak cache only when
        /// its type is Cacheable with a matching Mode, and other modes are ignored.
        /// </summary>
        public void Add(MyObject item)
        {
            if (!trx.Slot.Contains(item))
            {
                trx.Slot.Add(item);
            }

            if (CacheableAttribute.IsDefined(item))
            {
                CacheableAttribute attribute = CacheableAttribute.GetDefinedAttribute(item.GetType());
                switch (attribute.Mode)
                {
                    case CacheMode.Strong:
                        AddToStrongCache(item);
                        break;
                    case CacheMode.Weak:
                        AddToWeakCache(item.Id, new WeakReference<MyObject>(item));
                        break;
                }
            }
        }
        /// <summary>
        /// This empties the static caches for every transaction, not just this instance's
        /// transaction.
        /// </summary>
        public void Clear()
        {
            lock (locker)
            {
                strongCache.Clear();
                weakCache.Clear();
            }
            trx.Slot.Clear();
        }
        public bool Contains(MyObject item)
        {
            return ContainsKey(item.Id);
        }
        [Obsolete("This operation is invalid for this collection.", true)]
        public void CopyTo(MyObject[] array, int arrayIndex)
        {
            throw new InvalidOperationException("This operation is invalid for this collection.");
        }
        public bool Remove(MyObject item)
        {
            // The | operator removes the Id from every store that holds it.
            lock (locker)
                return strongCache.Remove(item.Id) | weakCache.Remove(item.Id) | trx.Slot.Remove(item);
        }
        public bool ContainsKey(Guid key)
        {
            // Returns true if any of the three stores holds the key, without checking whether the
            // copy is outdated.
            lock (locker)
                return strongCache.ContainsKey(key) || trx.Slot.ContainsKey(key) || weakCache.ContainsKey(key);
        }
        public bool RemoveKey(Guid key)
        {
            lock (locker)
                return strongCache.Remove(key) | weakCache.Remove(key) | trx.Slot.RemoveKey(key);
        }
        /// <summary>
        /// Builds the query once per type and reuses it from SelectQueryCache. It uses the first
        /// table that has a field mapped to "lastPersistence" and picks its columns by position,
        /// not by name. If t[0] is id and t[2] is last_persistence, with quotes [ and ], the result
        /// is SELECT COUNT([id]) FROM [Person] WHERE [last_persistence]&gt;{0} AND [id]={1}.
        /// </summary>
        private string MakeVerificationQuery(Type type)
        {
            Configuration config = Configuration.Instance();
            SelectQueryCache selectQueryCache = SelectQueryCache.Instance();

            if (selectQueryCache.Contains(PREFIX + type.FullName))
            {
                return selectQueryCache[PREFIX + type.FullName].ToString();
            }

            InternalObj table = InternalObjBuilder.GetReadStructure(type, DataOperations.Select);
            // Create a new StringBuilder...
            StringBuilder result;

            // Link the most upstream table that has a field named as lastPersistence...
            foreach (Table t in table.Where(delegate(Table candidate) { return candidate.FirstOrDefault(s => s.NameOnObject == "lastPersistence") != null; }))
            {
                // The "{0}" and "{1}" arguments pass through String.Format unchanged as
                // placeholders, which ExecuteScalar later fills with LastPersistence and Id.
                result = new StringBuilder(
                    String.Format("SELECT COUNT({0}{6}{1}) FROM {0}{2}{1} WHERE {0}{5}{1}>{3} AND {0}{6}{1}={4}",
                        config.QuoteStart,
                        config.QuoteEnd,
                        t.Name,
                        "{0}",
                        "{1}",
                        t[2].Name,
                        t[0].Name));
                // Link passing for selectQueryCache..
                selectQueryCache.Add(new KeyValuePair<string, StringBuilder>(PREFIX + type.FullName, result));
                return result.ToString();
            }
            // A type with no table mapping a lastPersistence field cannot be verified, so every
            // cache read of that type fails.
            throw new InvalidOperationException(
                "This operation is aborted by incapacity to resolve a verification query in MyObjectsCache class.");
        }
        #region Not Blurred
        /// <summary>
        /// A count above zero means the stored row's timestamp is later than the object's
        /// LastPersistence, so the cached copy is outdated.
        /// </summary>
        private bool Blurred(MyObject instance)
        {
            DBEngine engine = DBEngine.GetInstance(this.trx);
            Int32 nBlurred = Convert.ToInt32(engine.ExecuteScalar(
                this.MakeVerificationQuery(instance.GetType()),
                new Object[] { instance.LastPersistence, instance.Id }));
            return nBlurred > 0;
        }
        #endregion
        #region IDisposable Members
        /// <summary>
        /// Only the transaction link and its Commited handler are dropped, while the static caches
        /// keep their entries.
        /// </summary>
        public void Dispose()
        {
            if (this.trx != null)
                this.trx.Commited -= new EventHandler(trx_Commited);
            this.trx = null;
        }
        #endregion
        /// <summary>
        /// This struct carries the key and delay through ParameterizedThreadStart, which accepts a
        /// single object argument.
        /// </summary>
        private struct RemoveScheduleArgs
        {
            public int milliseconds;
            public Guid key;
        }
    }
}

/*
 * Holds the tables that make up one mapped type, kept both in insertion order and by table name,
 * and fills a MyObject instance from the values those tables map. SetValuesToInstance walks the
 * instance's type hierarchy, gathers each level's declared members marked with DBFieldAttribute,
 * and starts separate tasks that assign plain values and load referenced MyObject instances. The
 * two nested setter classes carry out that loading through Finder inside the caller's transaction.
 * Add, Remove and Clear lock the list so that the list and the dictionary change together.
 */
namespace ZALNOMEX.LightOne
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// Both collections always hold the same tables. The list gives positional order, which
    /// SuppressKeyOnDependantTables relies on, and the dictionary gives lookup by Table.Name.
    /// </summary>
    internal sealed class InternalObj : ICollection<Table>, IEnumerable<Table>, IEnumerable, ICloneable
    {
        private List<Table> indexedTables;
        private Type type;
        private Dictionary<string, Table> namedTables;

        /// <summary>
        /// A null type is rejected here because FullClassName and Type read it without any further
        /// check.
        /// </summary>
        public InternalObj(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            this.type = type;
            this.indexedTables = new List<Table>();
            this.namedTables = new Dictionary<string, Table>();
        }

        /// <summary>
        /// The dictionary insert runs first, so a duplicate Name throws before the list changes and
        /// both collections stay in step. Index is the position IndexOf finds after the append; for
        /// example, the third table added gets Index 2.
        /// </summary>
        public void Add(Table item)
        {
            lock (this.indexedTables)
            {
                // A null item fails here on item.Name, before either collection is modified.
                this.namedTables.Add(item.Name, item);
                this.indexedTables.Add(item);
                item.Index = this.indexedTables.IndexOf(item);
            }
        }

        public void Clear()
        {
            lock (this.indexedTables)
            {
                this.indexedTables.Clear();
                this.namedTables.Clear();
            }
        }

        /// <summary>
        /// MemberwiseClone keeps the same Type reference, but both collections are replaced. Each
        /// table is copied through Table.Clone and the name dictionary is rebuilt from those
        /// copies, so it points at the cloned tables and not at the originals.
        /// </summary>
        public object Clone()
        {
            InternalObj clone = (InternalObj)this.MemberwiseClone();
            clone.indexedTables = this.indexedTables.ConvertAll(t => (Table)t.Clone());
            // ToDictionary throws if two cloned tables report the same Name.
            clone.namedTables = clone.indexedTables.ToDictionary(t => t.Name);
            return clone;
        }

        public bool Contains(Table item)
        {
            return this.indexedTables.Contains(item);
        }

        public void CopyTo(Table[] array, int arrayIndex)
        {
            this.indexedTables.CopyTo(array, arrayIndex);
        }

        public void CopyTo(Table[] array)
        {
            this.indexedTables.CopyTo(array);
        }

        public IEnumerator<Table> GetEnumerator()
        {
            return this.indexedTables.GetEnumerator();
        }

        /// <summary>
        /// Each task started here writes a different member of the same instance, and every task is
        /// awaited together at the end. An exception from a member assignment surfaces through the
        /// rethrow after the final wait.
        /// </summary>
        public void SetValuesToInstance(MyObject instance, IDbTransaction trx)
        {
            ConcurrentBag<Task> tasks = new ConcurrentBag<Task>();
            // mapped resolves a column name (attr.FieldName) to an entry whose Value holds the raw
            // database value. It is shared by all the tasks below.
            DirectFieldMapper mapped = new DirectFieldMapper(this);
            List<Type> hierarchy = new List<Type>();
            hierarchy.AddRange(MetadataReader.GetHierarchy(instance.GetType(), typeof(MyObject)));
            foreach (var type in hierarchy)
            {
                // The two reflection lookups for one hierarchy level run in parallel, and
                // Task.WaitAll joins them before either result is read. Only the member arrays are
                // fetched inside the tasks: the where filters are deferred and run again on each
                // later enumeration.
                IEnumerable<FieldInfo> fieldInfos = null;
                IEnumerable<PropertyInfo> propInfos = null;

                Task.WaitAll(Task.Factory.StartNew(() =>
                {
                    // "lastPersistence" is taken by name even without DBFieldAttribute. Its column
                    // name comes from the LastPersistenceAttribute on the instance's concrete
                    // type.
                    fieldInfos = from s in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 where (s.Name == "lastPersistence" || DBFieldAttribute.IsDefined(s))
                                 select s;
                }),
                Task.Factory.StartNew(() =>
                {
                    propInfos = from s in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                where DBFieldAttribute.IsDefined(s)
                                select s;
                }));

                // Up to four tasks are queued per hierarchy level: plain fields, MyObject-typed
                // fields, plain properties and MyObject-typed properties. A level with no matching
                // members adds none.
                if (fieldInfos.Count() > 0)
                {
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        // Only members whose DataOperations include the Select flag are filled.
                        // For example, a member marked with Select together with another flag
                        // passes, while one without Select is skipped.
                        foreach (var item in (from s in fieldInfos
                            where !MyObject.IsMyObject(s.FieldType) && (s.Name == "lastPersistence" || (((DBFieldAttribute)s.GetCustomAttributes(typeof(DBFieldAttribute), false)[0]).DataOperations & DataOperations.Select) == DataOperations.Select)
                            select s))
                        {
                            var attr = (item.Name == "lastPersistence") 
                                ? new DBFieldAttribute(LastPersistenceAttribute.GetDefinedAttribute(instance.GetType()).FieldName) 
                                : (DBFieldAttribute)item.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];

                            try
                            {
                                // A database NULL always becomes null, before any Lazy, enum or
                                // conversion handling is tried.
                                if (mapped[attr.FieldName].Value is DBNull)
                                {
                                    item.SetValue(instance, null);
                                    continue;
                                }

                                // A Lazy-style member is built through a constructor that takes a
                                // Guid, found among public or non-public constructors. A missing
                                // constructor, a value that does not parse as a Guid, or a
                                // constructor that throws all leave the member null instead of
                                // failing the load.
                                if (Lazy.IsILazy(item.FieldType))
                                {
                                    try
                                    {
                                        ConstructorInfo cInfo = item.FieldType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(Guid) }, null);
                                        object lazyInstance = cInfo.Invoke(new object[] { new Guid(mapped[attr.FieldName].Value.ToString()) });

                                        item.SetValue(instance, lazyInstance);
                                    }
                                    catch
                                    {
                                        item.SetValue(instance, null);
                                    }

                                    continue;
                                }

                                bool isNullable;
                                try
                                {
                                    // This flag is true only for Nullable<T> where T is an enum. A
                                    // nullable non-enum falls through to Convert.ChangeType on its
                                    // underlying type.
                                    isNullable = item.FieldType.IsGenericType && (item.FieldType.GetGenericTypeDefinition() == typeof(Nullable<>) && item.FieldType.GetGenericArguments()[0].IsSubclassOf(typeof(Enum)));
                                }
                                catch
                                {
                                    isNullable = false;
                                }
                                if (isNullable)
                                {
                                    var arg = item.FieldType.GetGenericArguments()[0];
                                    // Enum.ToObject maps the raw number onto the enum. For
                                    // example, a stored 2 for an enum field yields the member
                                    // whose value is 2, which is then wrapped into the nullable
                                    // type.
                                    var enumValue = Enum.ToObject(arg, mapped[attr.FieldName].Value);

                                    item.SetValue(instance, Activator.CreateInstance(item.FieldType, new object[] { enumValue }));
                                }
                                else
                                {
                                    var value = mapped[attr.FieldName];
                                    object converted;
                                    if (item.FieldType.IsEnum)
                                    {
                                        converted = Enum.ToObject(item.FieldType, value.Value);
                                    }
                                    else if (item.FieldType == typeof(Image) || item.FieldType.IsSubclassOf(typeof(Image)))
                                    {
                                        // Image members expect the column to hold a byte array.
                                        // Image.FromStream decodes the picture from those bytes.
                                        var stream = new MemoryStream((byte[])value.Value);
                                        converted = Image.FromStream(stream);
                                    }
                                    else
                                        converted = Convert.ChangeType(value.Value, Nullable.GetUnderlyingType(item.FieldType) ?? item.FieldType);

                                    item.SetValue(instance, converted);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Wrapping the error adds the type and member name to the message
                                // and keeps the original exception as InnerException.
                                throw new ArgumentException("Erro occours on " + instance.GetType().Name + "." + item.Name + " when set a value, " + ex.Message, ex);
                            }
                        }
                    }));
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        // Reference members store the referenced object's Guid. A database NULL
                        // also reaches the empty-string check, because DBNull.ToString() returns
                        // an empty string, so the member becomes null.
                        foreach (var item in from s in fieldInfos
                            where MyObject.IsMyObject(s.FieldType) && (((DBFieldAttribute)s.GetCustomAttributes(typeof(DBFieldAttribute), false)[0]).DataOperations & DataOperations.Select) == DataOperations.Select
                            select s)
                        {
                            DBFieldAttribute attr = (DBFieldAttribute)item.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];

                            if (string.IsNullOrEmpty(mapped[attr.FieldName].Value.ToString()))
                            {
                                item.SetValue(instance, null);
                                continue;
                            }

                            // This Guid parse sits outside any try. A non-empty value that is not
                            // a Guid faults the task, and the final wait rethrows that error.
                            var flusher = new FieldInstanceSetter(trx, instance, item, new Guid(mapped[attr.FieldName].Value.ToString()));
                            flusher.Flush();
                        }
                    }));
                }

                // Same handling as for fields, except that no "lastPersistence" special case
                // applies to properties. Index-less SetValue calls are used for the property
                // writes.
                if (propInfos.Count() > 0)
                {
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        foreach (var item in (from s in propInfos
                            where !MyObject.IsMyObject(s.PropertyType) && (((DBFieldAttribute)s.GetCustomAttributes(typeof(DBFieldAttribute), false)[0]).DataOperations & DataOperations.Select) == DataOperations.Select
                            select s))
                        {
                            var attr = (DBFieldAttribute)item.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                            try
                            {
                                if (mapped[attr.FieldName].Value is DBNull)
                                {
                                    item.SetValue(instance, null, null);
                                    continue;
                                }

                                if (Lazy.IsILazy(item.PropertyType))
                                {
                                    try
                                    {
                                        ConstructorInfo cInfo = item.PropertyType.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(Guid) }, null);
                                        object lazyInstance = cInfo.Invoke(new object[] { new Guid(mapped[attr.FieldName].Value.ToString()) });

                                        item.SetValue(instance, lazyInstance, null);
                                    }
                                    catch
                                    {
                                        item.SetValue(instance, null, null);
                                    }

                                    continue;
                                }

                                bool isNullable;
                                try
                                {
                                    isNullable = item.PropertyType.IsGenericType && (item.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>) && item.PropertyType.GetGenericArguments()[0].IsSubclassOf(typeof(Enum)));
                                }
                                catch
                                {
                                    isNullable = false;
                                }
                                if (isNullable)
                                {
                                    var arg = item.PropertyType.GetGenericArguments()[0];
                                    var enumValue = Enum.ToObject(arg, mapped[attr.FieldName].Value);

                                    item.SetValue(instance, Activator.CreateInstance(item.PropertyType, new object[] { enumValue }), null);
                                }
                                else
                                {
                                    var value = mapped[attr.FieldName];
                                    object converted;
                                    if (item.PropertyType.IsEnum)
                                    {
                                        converted = Enum.ToObject(item.PropertyType, value.Value);
                                    }
                                    else if (item.PropertyType == typeof(Image) || item.PropertyType.IsSubclassOf(typeof(Image)))
                                    {
                                        var stream = new MemoryStream((byte[])value.Value);
                                        converted = Image.FromStream(stream);
                                    }
                                    else
                                        converted = Convert.ChangeType(value.Value, Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType);

                                    item.SetValue(instance, converted, null);
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new ArgumentException("Erro occours on " + instance.GetType().Name + "." + item.Name + " when set a value, " + ex.Message, ex);
                            }
                        }
                    }));
                    // Referenced objects for properties are loaded through PropertyInstanceSetter,
                    // the property version of the field path above.
                    tasks.Add(Task.Factory.StartNew(() =>
                    {
                        foreach (var item in (from s in propInfos
                            where MyObject.IsMyObject(s.PropertyType) && (((DBFieldAttribute)s.GetCustomAttributes(typeof(DBFieldAttribute), false)[0]).DataOperations & DataOperations.Select) == DataOperations.Select
                            select s))
                        {
                            DBFieldAttribute attr = (DBFieldAttribute)item.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];

                            if (string.IsNullOrEmpty(mapped[attr.FieldName].Value.ToString()))
                            {
                                item.SetValue(instance, null, null);
                                continue;
                            }

                            var flusher = new PropertyInstanceSetter(trx, instance, item, new Guid(mapped[attr.FieldName].Value.ToString()));
                            flusher.Flush();
                        }
                    }));
                }
            }

            try
            {
                // All queued tasks are awaited together, so the instance is fully populated only
                // once this method returns without throwing.
                if (tasks.Count > 0)
                    Task.WaitAll(tasks.ToArray());
            }
            catch (AggregateException ex)
            {
                // The first failure of a task reaches the caller as it was thrown.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>
        /// The first table keeps its id, className and lastPersistence fields. Each later table has
        /// fields with those NameOnObject values removed, so only the first table carries them.
        /// </summary>
        public void SuppressKeyOnDependantTables()
        {
            if (this.Count > 1)
            {
                for (int i = 1; i < this.Count; i++)
                {
                    // ToArray takes a copy of the matches first, because removing from a table
                    // while still enumerating it would invalidate the enumeration.
                    var fields = this[i].Where(f => f.NameOnObject == "id" || f.NameOnObject == "className" || f.NameOnObject == "lastPersistence").ToArray();
                    foreach (var f in fields)
                        this[i].Remove(f);
                }
            }
        }

        /// <summary>
        /// The name entry and the list entry are removed under the same lock. The result reports
        /// only whether the list held the item.
        /// </summary>
        public bool Remove(Table item)
        {
            bool removed;
            lock (this.indexedTables)
            {
                this.namedTables.Remove(item.Name);
                removed = this.indexedTables.Remove(item);
            }
            return removed;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.indexedTables.GetEnumerator();
        }


        public int Count
        {
            get
            {
                return this.indexedTables.Count;
            }
        }

        public string FullClassName
        {
            get
            {
                return this.type.FullName;
            }
        }

        /// <summary>
        /// Always false: Add, Remove and Clear are all allowed.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// C# requires every indexer of a type to share one IndexerName, so both overloads use
        /// GetItem.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("GetItem")]
        public Table this[int index]
        {
            get
            {
                return this.indexedTables[index];
            }
        }

        /// <summary>
        /// An unknown table name throws KeyNotFoundException from the dictionary.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("GetItem")]
        public Table this[string key]
        {
            get
            {
                return this.namedTables[key];
            }
        }

        /// <summary>
        /// The mapped type given to the constructor, which is never null.
        /// </summary>
        public Type Type
        {
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Loads one referenced object by Guid and stores it in a field of the instance being
        /// filled. Flush is the only entry point.
        /// </summary>
        private sealed class FieldInstanceSetter
        {
            private MyObject instance;
            private FieldInfo field;
            private Guid id;
            private IDbTransaction trx;

            public FieldInstanceSetter(IDbTransaction trx, MyObject instance, FieldInfo field, Guid id)
            {
                this.trx = trx;
                this.instance = instance;
                this.field = field;
                this.id = id;
            }

            public void Flush()
            {
                this.SetInstanceToInstance(this.trx, this.instance, this.field, this.id);
            }

            /// <summary>
            /// A field declared as an interface is looked up as MyObject, because an interface type
            /// gives no concrete type to search. Any failure in the lookup or the assignment leaves
            /// the field null instead of propagating.
            /// </summary>
            private void SetInstanceToInstance(IDbTransaction trx, MyObject instance, FieldInfo field, Guid id)
            {
                try
                {
                    Finder finder = new Finder();
                    MyObject found;
                    if (field.FieldType.IsInterface)
                        found = finder.FindById(typeof(MyObject), id, trx);
                    else
                        found = finder.FindById(field.FieldType, id, trx);

                    field.SetValue(instance, found);
                }
                catch
                {
                    field.SetValue(instance, null);
                }
            }
        }

        /// <summary>
        /// Same job as FieldInstanceSetter for a property, with the reference loaded inside the
        /// caller's transaction.
        /// </summary>
        private sealed class PropertyInstanceSetter
        {
            private MyObject instance;
            private Guid id;
            private PropertyInfo property;
            private IDbTransaction trx;

            public PropertyInstanceSetter(IDbTransaction trx, MyObject instance, PropertyInfo property, Guid id)
            {
                this.trx = trx;
                this.instance = instance;
                this.property = property;
                this.id = id;
            }

            public void Flush()
            {
                this.SetInstanceToInstance(this.trx, this.instance, this.property, this.id);
            }

            /// <summary>
            /// Interface-typed properties are searched as MyObject. Any exception, including a
            /// failed lookup, sets the property to null.
            /// </summary>
            private void SetInstanceToInstance(IDbTransaction trx, MyObject instance, PropertyInfo property, Guid id)
            {
                try
                {
                    Finder finder = new Finder();
                    MyObject found;
                    if (property.PropertyType.IsInterface)
                        found = finder.FindById(typeof(MyObject), id, trx);
                    else
                        found = finder.FindById(property.PropertyType, id, trx);
                    
                    property.SetValue(instance, found, null);
                }
                catch
                {
                    property.SetValue(instance, null, null);
                }
            }
        }
    }
}

/*
 * Gives persistent objects a string-backed Guid identity, equality and ordering based on that
 * identity, and save, load and delete operations run through a database engine and a
 * per-transaction object cache. Each persistence operation has two forms: one that opens its own
 * engine and transaction, commits or rolls back, and calls the other, which runs inside a
 * caller-supplied transaction. Within that transaction the virtual On* hook runs first, then the
 * matching public event, around the database work. Static finders read id and class-name pairs,
 * resolve each class name to a type and load every object by id, so results keep their concrete
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Data;
using System.ComponentModel;

using ZALNOMEX.LightOne.Cache;
using ZALNOMEX.LightOne.ComponentModel;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// An instance whose Id is Guid.Empty counts as unsaved: it compares by reference, hashes by
    /// object identity and is inserted rather than updated on its next save.
    /// </summary>
    [Serializable]
    [LastPersistence]
    [Id]
    [ClassName]
    public abstract class MyObject : MarshalByRefObject, IComparable, ICloneable, IMyObject, IEquatable<MyObject>, INotifyPropertyChanged
    {
        #region Delegates and Events

        #region delegates
        /// <summary>
        /// saving event delegate
        /// </summary>
        public event MyObjectTransactionHandler Saving;

        /// <summary>
        /// saved event delegate
        /// </summary>
        public event MyObjectTransactionHandler Saved;

        /// <summary>
        /// loading event delegate
        /// </summary>
        public event MyObjectTransactionHandler Loading;

        /// <summary>
        /// loaded event delegate
        /// </summary>
        public event MyObjectTransactionHandler Loaded;

        /// <summary>
        /// deleting event delegate
        /// </summary>
        public event MyObjectTransactionHandler Deleting;

        /// <summary>
        /// deleted event delegate
        /// </summary>
        public event MyObjectTransactionHandler Deleted;
        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Holds the identity as text; Clone sets it to the empty string, and the Id getter turns
        /// empty or unparsable text into Guid.Empty.
        /// </summary>
        protected string id;
        /// <summary>
        /// Set in the constructor to the runtime type's full name, so a subclass records its own
        /// name rather than this base class.
        /// </summary>
        protected internal string className;
        /// <summary>
        /// Keeps the default DateTime value until RefreshLastPersistence sets it; Save() puts back
        /// the earlier value if a save fails.
        /// </summary>
        protected internal DateTime lastPersistence;

        /// <summary>
        /// Each static helper locks its own object, so calls to different helpers never wait on
        /// each other.
        /// </summary>
        private static object VerifyQueryLocker = new object();
        private static object VerifyIsIMyObjectLocker = new object();
        private static object ImplicitlyIsLocker = new object();
        private static object IsMyObjectLocker = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the unique id of object
        /// </summary>
        public Guid Id
        {
            // Never throws: an empty id gives Guid.Empty, and text the Guid constructor rejects,
            // such as "abc", falls into the catch and also gives Guid.Empty.
            get 
            {  
                try
                {
                    if (String.IsNullOrEmpty(id))
                        return Guid.Empty;

                    return new Guid(id);
                }
                catch
                {
                    return Guid.Empty;
                }
            }
            internal set 
            {   
                // Guid.Empty is refused because it is the value that marks an object as unsaved.
                if (value == Guid.Empty)
                    throw new ArgumentNullException("MyObject constructor, id argument cannot be null.");

                id = value.ToString();
            }
        }

        /// <summary>
        /// Gets the name of Class.
        /// </summary>
        public string ClassName
        {
            get { return className; }
        }

        /// <summary>
        /// Gets the last persistence time
        /// </summary>
        public DateTime LastPersistence
        {
            get { return lastPersistence; }
        }

        #endregion

        #region Constructors

        [Obsolete("Before 1.0.2.* version this constructor is no more required in inherited classes", false)]
        protected MyObject(Guid id)
        {
            // An empty Guid is refused for the same reason as in the Id setter; any other value is
            // stored through Initialize.
            if (id == Guid.Empty)
                throw new ArgumentNullException("MyObject constructor, id argument cannot be null.");

            this.Initialize(id);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        protected MyObject()
        {
            // Leaves the object with an empty Id, so the first Save takes the insert path and gets
            // a new Guid.
            this.Initialize(Guid.Empty);            
        }

        #endregion

        #region Helpers

        [Obsolete("não utilize, invalido utilizando-se campos chave, id, class name, last... cusomizáveis.", true)]
        protected internal static void VerifyQuery(String query)
        {
            lock (MyObject.VerifyQueryLocker)
            {
                // The check lowercases the query and needs only the substrings "id" and
                // "class_name" to appear anywhere in it, so it does not check for real column
                // names.
                if (!query.ToLower().Contains("id")
                    || !query.ToLower().Contains("class_name"))
                {
                    throw new SyntaxErrorException("Required fields not present on query, id and class_name.");
                }
            }
        }

        protected internal static void VerifyIsIMyObject(Type type)
        {
            lock (MyObject.VerifyIsIMyObjectLocker)
            {
                // The interface is looked up by its full name; a type that neither is nor
                // implements IMyObject gets an ArgumentException.
                if (type.GetInterface(typeof(IMyObject).FullName) == null)
                {
                    throw new ArgumentException("The type passed don't be or don't implements IMyObject.");
                }
            }
        }

        public virtual bool ImplicitlyIs(System.Type type)
        {
            lock (MyObject.ImplicitlyIsLocker)
            {
                // True when the instance's runtime type is the given type or derives from it;
                // IsSubclassOf does not match interfaces, so passing an interface type gives
                // false.
                return this.GetType().IsSubclassOf(type) || this.GetType() == type;
            }
        }

        public static bool IsMyObject(System.Type type)
        {
            lock (MyObject.IsMyObjectLocker)
            {
                // True for MyObject itself and for every class derived from it.
                return type.IsSubclassOf(typeof(MyObject)) || type == typeof(MyObject);
            }
        }

        internal void RefreshLastPersistence()
        {
            // Uses local time from DateTime.Now, not UTC.
            lastPersistence = DateTime.Now;
        }
        #endregion

        #region private

        private void Initialize(Guid id)
        {
            // className is set before id, and both come only from this method, so every
            // constructor fills both fields.
            className = this.GetType().FullName;
            this.id = id.ToString();
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Saved objects hash by the id text, matching Equals; unsaved ones fall back to the
        /// identity hash, matching the reference comparison Equals uses for them.
        /// </summary>
        public override int GetHashCode()
        {
            // Equal objects, that is with the same saved id, give the same hash code.
            return this.Id == Guid.Empty ? base.GetHashCode() : id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is MyObject)
            {
                MyObject m = obj as MyObject;
                // If either side is unsaved, only the same instance is equal, so two new objects
                // with identical data still differ.
                if (this.Id == Guid.Empty || m.Id == Guid.Empty)
                {
                    return Object.ReferenceEquals(this, obj);
                }
                // Both ids are non-empty here, so the stored id strings are compared ordinally.
                return id.Equals(m.id);
            }
            else
            {
                // For anything that is not a MyObject this defers to the base reference
                // comparison, which returns false for a different object and for null.
                return base.Equals(obj);
            }
        }

        #endregion

        #region Interfaces

        /// <summary>
        /// Verifies if is equals
        /// </summary>
        /// <param name="obj">the object to be verified</param>
        /// <returns>zero when equal, else the order of the ids</returns>
        public int CompareTo(object obj)
        {
            if (obj is MyObject)
            {
                // Ordering follows Guid.CompareTo, so two unsaved objects compare as 0 even when
                // Equals says they differ.
                return this.Id.CompareTo(((MyObject)obj).Id);
            }
            // Any value that is not a MyObject, null included, gives -2 instead of throwing.
            return -2;
        }

        /// <summary>
        /// Makes a copy of this instance
        /// </summary>
        /// <returns>the copy</returns>
        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, including the backing fields of the
            // field-like events, so the copy keeps the original's subscribers.
            MyObject m = this.MemberwiseClone() as MyObject;
            // Clearing id makes the copy unsaved: its Id reads Guid.Empty, it compares by
            // reference, and Save will insert it as a new row.
            m.id               = String.Empty;
            return m;
        }

        /// <summary>
        /// Make a copy of this instance and assing a new Id to it.
        /// </summary>
        /// <param name="id">the id to be assigned to copy</param>
        /// <returns>the copy</returns>
        internal MyObject Clone(Guid id)
        {
            MyObject m = this.Clone() as MyObject;
            // Replaces the empty id set by Clone(), so the copy equals, and hashes like, any saved
            // object carrying that id.
            m.id = id.ToString();
            return m;
        }

        public static bool operator==(MyObject A, MyObject B)
        {      
            // Casting to object makes these comparisons use reference equality; applying == to
            // MyObject here would call this operator again without end.
            if ((object)A == null  || (object)B == null)   // caso um objeto refira-se a null...
                return ((object)A == (object)B);         // ...ambos precisam referir-se a null para serem iguais

            return A.Equals(B);                          // senão, verifica suas equivalências
        }

        public static bool operator!=(MyObject A, MyObject B)
        {
            // Defined through == so both operators treat null and unsaved objects the same way.
            return !(A == B);                            // utiliza o operador '==' e inverte o resultado
        }

        #endregion

        #region IEquatable Members

        public bool Equals(MyObject other)
        {
            // other == null goes through the overloaded operator, which gives true only for a null
            // reference, so no null reaches Equals(object).
            return other == null                     
                    ? false                         // retorna falso se estiver comparando com null
                    : this.Equals((object)other);   // senão, compara como Equals(object)
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        internal void CallPropertyChanged(string propertyName)
        {
            // Copies nothing and checks for subscribers first; Load calls this for each public
            // property after filling the instance.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Static Finders

        /// <summary>
        /// Runs inside the caller's transaction and leaves commit or rollback to the caller; only a
        /// null transaction is checked here.
        /// </summary>
        public static MyObject FindById(IDbTransaction trx, Guid id)
        {
            if (trx == null)
                throw new ArgumentNullException("trx");

            Finder f = new Finder();
            return f.FindById(typeof(MyObject), id, trx);
        }

        /// <summary>
        /// Opens its own engine and transaction, commits after the lookup succeeds, and on any
        /// failure rolls back before rethrowing.
        /// </summary>
        protected static MyObject FindById(Type type, Guid id)
        {
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                using (IDbTransaction trx = dbe.BeginTransaction())
                {
                    MyObject result;

                    try
                    {
                        Finder f = new Finder();
                        result = f.FindById(type, id, trx);
                        trx.Commit();
                    }
                    catch (Exception ex)
                    {
                        trx.Rollback();
                        throw ex;
                    }
                    return result;
                }
            }
        }

        public static MyObject FindById(Guid id)
        {
            // Passes MyObject as the type, so the concrete class comes from the Finder rather than
            // from the caller.
            return MyObject.FindById(typeof(MyObject), id);
        }

        public static MyObject[] FindById(Guid[] ids)
        {
            return MyObject.FindById(typeof(MyObject), ids);
        }

        protected static MyObject[] FindById(Type type, Guid[] ids)
        {
            // The type is checked once, before any lookup, so an invalid type fails before any
            // transaction is opened.
            VerifyIsIMyObject(type);

            List<MyObject> result = new List<MyObject>();
            // Each id is loaded in its own transaction, in input order; an empty array returns an
            // empty array without touching the database.
            foreach (Guid id in ids)
            {
                result.Add(MyObject.FindById(type, id));
            }
             
            return result.ToArray();
        }

        /// <summary>
        /// Runs in two phases: it first reads every id and class-name pair and disposes the reader
        /// and engine, then loads each object, because each FindById opens its own engine and
        /// transaction.
        /// </summary>
        protected static MyObject[] FindBySql(String sql, params object[] args)
        {
            List<KeyValuePair<Guid, String>> ids = new List<KeyValuePair<Guid, String>>();
            TypesPool appTypes = new TypesPool();
            List<MyObject> result = new List<MyObject>();
            using (DBEngine dbe = DBEngine.GetInstance())
            {
                using (IDataReader dr = dbe.ExecuteReader(sql, args))
                {
                    while (dr.Read())
                    {
                        // The id column is read as text and parsed, so a null or unparsable value
                        // throws here and stops the whole read.
                        ids.Add(new KeyValuePair<Guid, string>(new Guid(Convert.ToString(dr[Global.ID])), Convert.ToString(dr[Global.CLASS_NAME])));
                    }
                    // Try & ignore exception if my IDataReader does not support Close() method.
                    try
                    {
                        dr.Close();
                    }
                    catch
                    {
                    }
                }
            }
            foreach (KeyValuePair<Guid, String> keys in ids)
            {
                // The stored class name picks the type through the TypesPool indexer, so one query
                // can return objects of several classes.
                result.Add(MyObject.FindById(appTypes[keys.Value], keys.Key));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Unlike the overload without a transaction, every object is loaded through the caller's
        /// transaction, and the engine is taken from that transaction and not disposed here.
        /// </summary>
        protected static MyObject[] FindBySql(IDbTransaction trx, String sql, params object[] args)
        {
            DBEngine dbe = DBEngine.GetInstance(trx);
            TypesPool appTypes = new TypesPool();
            List<MyObject> result = new List<MyObject>();

            List<KeyValuePair<Guid, String>> ids = new List<KeyValuePair<Guid, String>>();
            // The reader is disposed before the loads start, so the loads can run on the same
            // transaction.
            using (IDataReader dr = dbe.ExecuteReader(sql, args))
            {
                while (dr.Read())
                {
                    ids.Add(new KeyValuePair<Guid, string>(new Guid(Convert.ToString(dr[Global.ID])), Convert.ToString(dr[Global.CLASS_NAME])));
                }
            }
            foreach (KeyValuePair<Guid, String> keys in ids)
            {
                // A new Finder is created for every row; the loads commit nothing, leaving that to
                // the caller.
                Finder f = new Finder();
                result.Add(f.FindById(appTypes[keys.Value], keys.Key, trx));
            }
            return result.ToArray();
        }

        protected static MyObject[] FindAll(Type type)
        {
            // The query unions the id and class-name columns of every table mapped for the type,
            // and FindBySql then loads each row by its stored class.
            StringBuilder query = MyObject.EvalUnionSelect(type);

            return MyObject.FindBySql(query.ToString());
        }

        /// <summary>
        /// Being an iterator, this method does nothing, not even the type check, until enumeration
        /// starts, and each id is loaded only when the caller asks for the next item.
        /// </summary>
        protected static IEnumerable<MyObject> EnumerableFindById(Type type, Guid[] ids)
        {
            MyObject.VerifyIsIMyObject(type);

            foreach (Guid id in ids)
            {
                yield return MyObject.FindById(type, id);
            }
        }

        protected static IEnumerable<MyObject> EnumerableFindBySql(String sql, params object[] args)
        {
            TypesPool appTypes = new TypesPool();

            List<KeyValuePair<Guid, String>> ids = new List<KeyValuePair<Guid, String>>();

            // The query runs when enumeration first advances; all pairs are read and the reader
            // and engine disposed before the first object is yielded.
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDataReader dr = dbe.ExecuteReader(sql, args))
            {
                while (dr.Read())
                {
                    ids.Add(new KeyValuePair<Guid, string>(new Guid(Convert.ToString(dr[Global.ID])), Convert.ToString(dr[Global.CLASS_NAME])));
                }
            }

            foreach (KeyValuePair<Guid, String> keys in ids)
            {
                // Each object is loaded in its own transaction at the moment it is yielded, so
                // stopping enumeration early skips the remaining loads.
                yield return MyObject.FindById(appTypes[keys.Value], keys.Key);
            }
        }

        protected static IEnumerable<MyObject> EnumerableFindAll(Type type)
        {
            StringBuilder query = MyObject.EvalUnionSelect(type);

            return MyObject.EnumerableFindBySql(query.ToString());
        }

        private static StringBuilder EvalUnionSelect(Type type)
        {
            DBEngine dbe = DBEngine.GetInstance();
            dbe.Dispose(); // the engine is only needed to load the configuration
            Configuration c = Configuration.Instance();

            VerifyIsIMyObject(type);
            // Gives, for each table mapped to the type, the column names of its ID and ClassName
            // key fields.
            Dictionary<Table, Dictionary<KeyField, string>> tables = MetadataReader.GetTableAndKeyFieldNames(type);
            // Placeholders: {0} and {1} are the configured quote marks, {2} the id column and {3}
            // the class-name column.
            String unionFormatStart = "SELECT {0}{2}{1}, {0}{3}{1} FROM ";
            StringBuilder unionQuery = new StringBuilder();

            int index = 0;
            // For example, with quotes [ and ] and tables A and B whose key columns are X, Y and
            // P, Q, the result is "SELECT [X], [Y] FROM [A] UNION SELECT [P], [Q] FROM [B]"; no
            // tables gives an empty query.
            foreach (Table table in tables.Keys)
            {
                // The table name is joined into the format string itself, and " UNION " is added
                // after every table except the last, found by comparing index with tables.Count -
                // 1.
                unionQuery.AppendFormat(
                    unionFormatStart + "{0}" + table.Name + "{1}" + (index == tables.Count - 1 ? "" : " UNION "),
                    c.QuoteStart,
                    c.QuoteEnd,
                    tables[table][KeyField.ID],
                    tables[table][KeyField.ClassName]);
                index++;
            }
            return unionQuery;
        }

        #endregion

        #region Persistence

        protected void Save()
        {
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDbTransaction trx = dbe.BeginTransaction())
            {
                // Kept so that a change to lastPersistence made during a failed save can be put
                // back before the rollback.
                DateTime lastPersistence = this.lastPersistence;
                try
                {
                    Save(trx);
                    trx.Commit();
                }
                catch (Exception ex)
                {
                    this.lastPersistence = lastPersistence;
                    trx.Rollback();
                    // Failures are wrapped in OperationCanceledException with the original as
                    // inner exception; Save(trx) has already wrapped them once.
                    throw new OperationCanceledException("MyObject.Save()\n" + ex.Message, ex);
                }
            }
        }

        protected void Save(IDbTransaction trx)
        {
            // The original id is kept so that a failure after a new Guid is assigned returns the
            // object to its unsaved state.
            string id = this.id;
            try
            {
                this.OnSaving(trx);
                if (Saving != null) Saving(this, trx);

                MyObjectsCache cache = new MyObjectsCache(trx);
                DBEngine dbe = DBEngine.GetInstance(trx);

                // An empty Id means a new object: a fresh Guid is assigned before the insert so
                // the row and the instance carry the same id.
                if (this.Id == Guid.Empty)
                {
                    this.id = Guid.NewGuid().ToString();
                    dbe.Insert(this, trx);
                }
                else
                {
                    dbe.Update(this, trx);
                }
                // The cache entry is added only after the insert or update succeeds, and is tied
                // to this transaction.
                cache.Add(this);

                this.OnSaved(trx);
                if (Saved != null) Saved(this, trx);

            }
            catch (Exception ex)
            {
                // Only id is restored; changes made by hooks or event handlers stay in place.
                this.id = id;

                throw new OperationCanceledException("MyObject.Save(IdbTransaction)\n" + ex.Message, ex);
            }
        }

        protected virtual void OnSaving(IDbTransaction trx) { }
        protected virtual void OnSaved(IDbTransaction trx) { }

        protected void Load()
        {
            // An id set to the empty string, as after Clone, makes Load do nothing.
            if (id != String.Empty)
            {
                using (DBEngine dbe = DBEngine.GetInstance())
                using (IDbTransaction trx = dbe.BeginTransaction())
                {
                    try
                    {
                        this.Load(trx);
                        trx.Commit();
                    }
                    catch (Exception ex)
                    {
                        trx.Rollback();
                        throw new OperationCanceledException("MyObject.Load()\n" + ex.Message, ex);
                    }
                }
            }
        }

        protected void Load(IDbTransaction trx)
        {
            if (id != String.Empty)
            {
                try
                {
                    this.OnLoading(trx);
                    if (Loading != null) Loading(this, trx);

                    MyObjectsCache cache = new MyObjectsCache(trx);
                    // A cached instance for this id in the same transaction is copied instead of
                    // querying the database.
                    MyObject cacheMyObject = cache[this.Id];

                    if (cacheMyObject == null)
                    {
                        DBEngine dbe = DBEngine.GetInstance(trx);
                        InternalObj ios = InternalObjBuilder.GetReadStructure(this.GetType(), DataOperations.Select);
                        StringBuilder query = InternalObjProcessor.BuildSelectQuery(ios);

                        IDataParameter param = dbe.CreateParameter();
                        // The single parameter takes its name from the ID field of the first table
                        // in the read structure and its value from the id text.
                        param.ParameterName = ios[0][Global.ID].GetParameterName();
                        param.Value = id;
                        dbe.Parameters.Add(param);
                        dbe.CommandText = query.ToString();
                        using (IDataReader data = dbe.ExecuteReader())
                        {
                            // Only the first row is used; each field of every table in the
                            // structure takes the column of the same name, and no row means the
                            // instance cannot be loaded.
                            if (data.Read())
                            {
                                for (Int32 j = 0; j < ios.Count; j++)
                                    foreach (Field fld in ios[j])
                                        ios[j][fld.Name].Value = data[fld.Name];
                            }
                            else
                                throw new OperationCanceledException("MyObject.Load(IDbTransaction)\nThe current instance can't be loaded.");
                        }
                        ios.SuppressKeyOnDependantTables();
                        // Key values are suppressed on dependent tables before the read values are
                        // written into this instance.
                        ios.SetValuesToInstance(this, trx);
                    }
                    else
                    {
                        FieldInfo[] myObjectFields;
                        // Fields are copied for each type in the hierarchy from the runtime type
                        // up to MyObject, so fields declared at every level are copied.
                        foreach (Type type in MetadataReader.GetHierarchy(this.GetType(), typeof(MyObject)))
                        {
                            myObjectFields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            foreach (FieldInfo field in myObjectFields)
                            {
                                // The instance keeps its own event subscribers.
                                if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                                    field.SetValue(this, field.GetValue(cacheMyObject));
                            }
                        }
                    }
                    // After either path, PropertyChanged is raised for every public instance
                    // property not marked with SupressNotifyPropertyChangeAttribute.
                    foreach (PropertyInfo property in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        if (!SupressNotifyPropertyChangeAttribute.IsDefined(property))
                            this.CallPropertyChanged(property.Name);

                    this.OnLoaded(trx);
                    if (Loaded != null) Loaded(this, trx);
                }
                catch (Exception ex)
                {
                    // Every failure, including hook, handler and missing-row errors, is wrapped
                    // the same way; this overload does not roll back.
                    throw new OperationCanceledException("MyObject.Load(IdbTransaction)\n" + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Lets other code in the assembly run the protected hooks without raising the Loading or
        /// Loaded events.
        /// </summary>
        internal void CallOnLoaded(IDbTransaction trx)
        {
            this.OnLoaded(trx);
        }
        protected virtual void OnLoaded(IDbTransaction trx) { }
        internal void CallOnLoading(IDbTransaction trx)
        {
            this.OnLoading(trx);
        }
        protected virtual void OnLoading(IDbTransaction trx) { }

        /// <summary>
        /// Internal wrappers that give the rest of the assembly access to the protected Delete
        /// overloads.
        /// </summary>
        internal void Delete_() { this.Delete(); }
        internal void Delete_(IDbTransaction trx) { this.Delete(trx); }
        protected void Delete()
        {
            using (DBEngine dbe = DBEngine.GetInstance())
            using (IDbTransaction trx = dbe.BeginTransaction())
            {
                try
                {
                    // The cache is created before the delete, and the object is removed from it
                    // only after the commit succeeds, so a failed delete leaves the cache
                    // unchanged.
                    MyObjectsCache cache = new MyObjectsCache(trx);
                    this.Delete(trx);
                    trx.Commit();
                    cache.Remove(this);
                }
                catch (Exception ex)
                {
                    trx.Rollback();
                    throw new OperationCanceledException("MyObject.Delete()\n" + ex.Message, ex);
                }
            }
        }

        protected void Delete(IDbTransaction trx)
        {
            DBEngine dbe = DBEngine.GetInstance(trx);
            try
            {
                this.OnDeleting(trx);
                if (Deleting != null) Deleting(this, trx);

                // The delete runs between the Deleting and Deleted notifications; if it throws,
                // Deleted is not raised.
                dbe.Delete(this, trx);

                this.OnDeleted(trx);
                if (Deleted != null) Deleted(this, trx);
            }
            catch (Exception ex)
            {
                // The id is left as it is, so after a delete the object still reads as saved.
                throw new OperationCanceledException("MyObject.Delete(IDbTransaction)\n" + ex.Message, ex);
            }
        }

        protected virtual void OnDeleting(IDbTransaction trx) { }
        protected virtual void OnDeleted(IDbTransaction trx) { }

        #endregion
    }
}

/*
 * Turns a MyObject type hierarchy into an InternalObj: one Table per class that carries
 * DBTableAttribute, each holding Field entries built from DBFieldAttribute members plus the id and
 * className key columns, and lastPersistence for the first table. GetWriteStructure reads current
 * member values from an instance and rebuilds the model on every call. GetReadStructure builds a
 * model without values and looks it up in VoidInternalObjCache by type name. Both walk the
 * hierarchy from the base end down to the concrete type via MetadataReader.GetHierarchy, and each
 * holds its own static mutex for the whole build, so builds of the same kind run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Provides means of build the InternalObject.
    /// </summary>
    internal static class InternalObjBuilder
    {
        /// <summary>
        /// Mutex to controle the multithreading structure building readings.
        /// </summary>
        static Mutex readMutex;
        /// <summary>
        /// Mutex to controle the multithreading structure building changings.
        /// </summary>
        static Mutex writeMutex;

        /// <summary>
        /// Initializes the mutex.
        /// </summary>
        static InternalObjBuilder()
        {
            // Both mutexes are unnamed, so they are local to this process. A Mutex is owned by the
            // thread that waited on it, which is why each builder releases it in a finally on that
            // same thread.
            readMutex = new Mutex();
            writeMutex = new Mutex();
        }

        /// <summary>
        /// Builds a table's key columns in write mode. Column names come from the IdAttribute,
        /// ClassNameAttribute and LastPersistenceAttribute resolved for type, and values are read
        /// from the instance fields named id, className and lastPersistence. The order is always
        /// id, className, lastPersistence, and the third entry is present only when
        /// makeLastPersistence is true, which GetWriteStructure passes for the first table only.
        /// </summary>
        private static Field[] GetKeyFieldsToWrite(Type type, IMyObject instance, bool makeLastPersistence)
        {
            var idAtt = IdAttribute.GetDefinedAttribute(type);
            var id = CreateFieldToWrite(idAtt, type, instance, "id");
            var classNameAtt = ClassNameAttribute.GetDefinedAttribute(type);
            var className = CreateFieldToWrite(classNameAtt, type, instance, "className");

            if (makeLastPersistence)
            {
                var lastPerAtt = LastPersistenceAttribute.GetDefinedAttribute(type);
                var lastPer = CreateFieldToWrite(lastPerAtt, type, instance, "lastPersistence");
                return new Field[] { id, className, lastPer };
            }
            else
                return new Field[] { id, className };
        }

        /// <summary>
        /// Read-mode twin of GetKeyFieldsToWrite: same attributes, field names and order, but no
        /// values are read, since Finder fills Value from the data reader later.
        /// </summary>
        private static Field[] GetKeyFieldsToRead(Type type, bool makeLastPersistence)
        {
            var idAtt = IdAttribute.GetDefinedAttribute(type);
            var id = CreateFieldToRead(idAtt, type, "id");
            var classNameAtt = ClassNameAttribute.GetDefinedAttribute(type);
            var className = CreateFieldToRead(classNameAtt, type, "className");

            if (makeLastPersistence)
            {
                var lastPerAtt = LastPersistenceAttribute.GetDefinedAttribute(type);
                var lastPer = CreateFieldToRead(lastPerAtt, type, "lastPersistence");
                return new Field[] { id, className, lastPer };
            }
            else
                return new Field[] { id, className };
        }

        /// <summary>
        /// Looks up classField by exact name among the public and non-public instance fields of
        /// type. The attribute supplies the column name, and the field's current value on instance
        /// becomes Field.Value. Key columns always get Operations set to All.
        /// </summary>
        internal static Field CreateFieldToWrite(FieldNameAttribute attribute, Type type, IMyObject instance, string classField)
        {
            FieldInfo fi = type.GetField(classField, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return new Field(attribute.FieldName) { NameOnObject = fi.Name, Operations = DataOperations.All, Value = fi.GetValue(instance) };
        }


        private static Field CreateFieldToRead(FieldNameAttribute attribute, Type type, string classField)
        {
            FieldInfo fi = type.GetField(classField, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return new Field(attribute.FieldName) { NameOnObject = fi.Name, Operations = DataOperations.All };
        }

        /// <summary>
        /// Generates an instance of InternalObject by MySystem.Data.DBFieldAttribute attributes contained in navigation
        /// type hierarchy, or by MySystem.Data.DBTableAttribute attributes on properties that are derived from MyDataDB
        /// class.
        /// </summary>
        /// <param name="instance">The instance to navigate.</param>
        /// <returns>Returns an instance of DatabaseObjectModel containing all Tables, Fields, Values and Operators.</returns>
        public static InternalObj GetWriteStructure<T>(T instance, DataOperations operations) where T : IMyObject
        {
            try
            {
                // The write mutex is held for the whole build and released in the finally below on
                // every exit path, including exceptions thrown by reflection.
                writeMutex.WaitOne();
                /*
                 * Initializations
                 */
                Type[] hierarchy = MetadataReader.GetHierarchy(instance.GetType(), typeof(T));
                // The model is typed by the runtime type of instance, while the hierarchy walk
                // stops at T: for an instance of C : B : MyObject passed as B, the hierarchy is
                // [B, C].
                InternalObj objModel = new InternalObj(instance.GetType());
                List<Field> fields = new List<Field>();
                // i is the index of the latest table added. It stays -1 until the first type
                // carrying DBTableAttribute, so members of types before that point pile up in
                // fields and later land in table 0.
                int i = -1;
                foreach (Type type in hierarchy)
                {

                    /*
                     * Tables
                     */
                    if (DBTableAttribute.IsDefined(type))
                    {
                        i++;
                        Table table = new Table(((DBTableAttribute[])type.GetCustomAttributes(typeof(DBTableAttribute), false))[0].TableName);
                        objModel.Add(table);
                        // Only table 0, the one for the most-base mapped type, gets the
                        // lastPersistence column; later tables receive only id and className.
                        if (i == 0)
                            objModel[i].AddRange(GetKeyFieldsToWrite(type, instance, true));
                        else
                            objModel[i].AddRange(GetKeyFieldsToWrite(type, instance, false));
                    }
                    /*
                     * Fields
                     */
                    FieldInfo[] infos = type.GetFields(System.Reflection.BindingFlags.Instance | BindingFlags.Public |
                                                                BindingFlags.DeclaredOnly | BindingFlags.NonPublic);

                    foreach (FieldInfo fi in infos)
                        if (DBFieldAttribute.IsDefined(fi))
                        {
                            DBFieldAttribute att = (DBFieldAttribute)fi.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                            // A member is kept only when its declared flags contain every bit in
                            // operations, not just one: if operations combines two flags, a member
                            // declared with only one of them is skipped.
                            if ((att.DataOperations & operations) == operations) // Test the bit flags to definr what filed to add.
                            {
                                Field field = new Field(att.FieldName);
                                field.NameOnObject = fi.Name;
                                field.Operations = att.DataOperations;
                                // The value is captured now, so the model reflects the instance as
                                // it was at the time of the call.
                                field.Value = fi.GetValue(instance);
                                fields.Add(field);
                            }
                        }
                    /*
                     * Properties
                     */
                    PropertyInfo[] pInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                                                                | BindingFlags.DeclaredOnly);

                    foreach (PropertyInfo pi in pInfos)
                        if (DBFieldAttribute.IsDefined(pi))
                        {
                            DBFieldAttribute att = (DBFieldAttribute)pi.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                            if ((att.DataOperations & operations) == operations) // Test the bit flags to definr what filed to add.
                            {
                                Field field = new Field(att.FieldName);
                                field.NameOnObject = pi.Name;
                                field.Operations = att.DataOperations;
                                // A write-only property yields a null value instead of a getter
                                // call.
                                field.Value = pi.CanRead ? pi.GetValue(instance, null) : null;
                                fields.Add(field);
                            }
                        }
                    // This type's members, plus any carried over from tableless base types, go to
                    // the latest table. A tableless type below a mapped one therefore adds its
                    // members to the table of its nearest mapped ancestor.
                    if (i > -1)
                    {
                        objModel[i].AddRange(fields.ToArray());
                        fields.Clear();
                    }
                }

                // Fallback when no type in the hierarchy has DBTableAttribute: a single table
                // named after the runtime type's short name receives the collected members, with
                // no key columns. With no members either, an empty model is returned.
                if (objModel.Count == 0 && fields.Count > 0)
                {
                    Table table = new Table(instance.GetType().Name);
                    objModel.Add(table);
                    objModel[0].AddRange(fields.ToArray());
                }

                /*
                 * Return of data
                 */
                return objModel;
            }
            finally
            {
                writeMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Creates an InternalDatabaseObject defining all information that will be used to build database operations.
        /// </summary>
        /// <param name="startType">Start type in type hyerarchy.</param>
        /// <returns>Returns an instance of DatabaseObjectModel built from type hyerarchy.</returns>
        public static InternalObj GetReadStructure(Type startType, DataOperations operations)
        {
            // Walks all the way up to MyObject, so the table for the most-base mapped type becomes
            // table 0.
            return GetReadStructure(startType, typeof(MyObject), operations);
        }

        /// <summary>
        /// Creates an InternalDatabaseObject defining all information that will be used to build database operations.
        /// </summary>
        /// <param name="startType">Start type in type hyerarchy.</param>
        /// <param name="stopType">Stop type to verify in type hyerarchy.</param>
        /// <returns>Returns an instance of DatabaseObjectModel built from type hyerarchy.</returns>
        public static InternalObj GetReadStructure(Type startType, Type stopType, DataOperations operations)
        {
            try
            {
                // Read builds are serialized by readMutex, which is separate from writeMutex, so
                // one read build and one write build can run at the same time.
                readMutex.WaitOne();
                var cache = new ZALNOMEX.LightOne.Cache.VoidInternalObjCache();
                // The lookup uses startType.FullName alone, and operations and stopType play no
                // part in it, so a hit returns whatever is stored for that type. The MyObject
                // subclass check below runs only on a miss.
                if (cache.ContainsKey(startType.FullName))
                    return cache[startType.FullName];
                else
                {
                    if (!startType.IsSubclassOf(typeof(MyObject)))
                        throw new ArgumentException("startType don't inherits MyObject.");
                    /*
                     * Initializations
                     */
                    Type[] hierarchy = MetadataReader.GetHierarchy(startType, stopType);
                    InternalObj objModel = new InternalObj(startType);
                    List<Field> fields = new List<Field>();
                    int i = -1;


                    foreach (Type type in hierarchy)
                    {
                        /*
                         * Tables
                         */
                        if (DBTableAttribute.IsDefined(type))
                        {
                            i++;
                            Table table = new Table(((DBTableAttribute[])type.GetCustomAttributes(typeof(DBTableAttribute), false))[0].TableName);
                            objModel.Add(table);
                            // Unlike the write path, key fields go into the pending list after any
                            // members carried over from tableless base types, so those members
                            // precede id and className in a read table. lastPersistence is added
                            // only when i is 0, the first table.
                            fields.AddRange(GetKeyFieldsToRead(type, i == 0));
                        }
                        /*
                         * Fields
                         */
                        FieldInfo[] infos = type.GetFields(System.Reflection.BindingFlags.Instance | BindingFlags.Public |
                                                                    BindingFlags.DeclaredOnly | BindingFlags.NonPublic);

                        foreach (FieldInfo fi in infos)
                            if (DBFieldAttribute.IsDefined(fi))
                            {
                                DBFieldAttribute att = (DBFieldAttribute)fi.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                                if ((att.DataOperations & operations) == operations) // Test the bit flags to definr what filed to add.
                                {
                                    Field field = new Field(att.FieldName);
                                    field.NameOnObject = fi.Name;
                                    field.Operations = att.DataOperations;
                                    fields.Add(field);
                                }
                            }
                        /*
                         * Properties
                         */
                        PropertyInfo[] pInfos = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic
                                                                    | BindingFlags.DeclaredOnly);

                        foreach (PropertyInfo pi in pInfos)
                            if (DBFieldAttribute.IsDefined(pi))
                            {
                                DBFieldAttribute att = (DBFieldAttribute)pi.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                                if ((att.DataOperations & operations) == operations) // Test the bit flags to definr what filed to add.
                                {
                                    Field field = new Field(att.FieldName);
                                    field.NameOnObject = pi.Name;
                                    field.Operations = att.DataOperations;
                                    fields.Add(field);
                                }
                            }
                        if (i > -1)
                        {
                            objModel[i].AddRange(fields.ToArray());
                            fields.Clear();
                        }
                    }

                    if (objModel.Count == 0 && fields.Count > 0)
                    {
                        Table table = new Table(startType.Name);
                        objModel.Add(table);
                        objModel[0].AddRange(fields.ToArray());
                    }

                    /*
                     * Return of data
                     */

                    cache.Add(objModel);
                    // Returns the entry the cache holds under the type name rather than the local
                    // objModel, so this call and later hits read the same cache entry.
                    return cache[startType.FullName];
                }
            }
            finally
            {
                readMutex.ReleaseMutex();
            }
        }
    }
}

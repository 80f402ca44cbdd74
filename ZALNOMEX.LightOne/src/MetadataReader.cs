/*
 * Reads mapping metadata from MyObject subclasses by reflection: the chain of types from a class
 * up to a stop type, table names from DBTableAttribute, column names from DBFieldAttribute and
 * key-column names from FieldNameAttribute. GetHierarchy underlies many of the other methods and
 * always returns the chain base first. For abstract types with no mapped ancestor, GetSignTables
 * collects the tables of mapped subclasses from TypesPool, GetDiscoverTypeQuery unions them into
 * one SELECT, and GetRealTypeOf runs that query to map a stored class name back to a Type.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using ZALNOMEX.LightOne.Data;
using System.Reflection;
using System.Linq;
using ZALNOMEX.LightOne.Cache;
using System.Data.Common;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Static class that allows users to analyze type structure that inherits MyObject.
    /// </summary>
    public static class MetadataReader
    {
        /// <summary>
        /// Extract all table names on the hierarchy of class.
        /// </summary>
        internal static string[] ExtractTables(Type type)
        {
            // Names come out base first: for C : B : MyObject with tables on B and C, the result
            // is B's table followed by C's table.
            var l = new List<string>();
            foreach (Type k in GetHierarchy(type, typeof(MyObject)))
                if (DBTableAttribute.IsDefined(k))
                {
                    var att = (DBTableAttribute)k.GetCustomAttributes(typeof(DBTableAttribute), false)[0];
                    l.Add(att.TableName);
                }
            return l.ToArray();
        }

        /// <summary>
        /// Extract the name of the main table defined.
        /// </summary>
        internal static string ExtractMainTable(Type type)
        {
            // Returns the table of the most-base mapped type, the first hit in base-first order.
            // RewardSeekDBTableDefinedType instead finds the nearest one going upward.
            foreach (Type k in GetHierarchy(type, typeof(MyObject)))
                if (DBTableAttribute.IsDefined(k))
                {
                    var att = (DBTableAttribute)k.GetCustomAttributes(typeof(DBTableAttribute), false)[0];
                    return att.TableName;
                }
            throw new InvalidOperationException("The type passed don't have table in your hierarchy");
        }

        /// <summary>
        /// Gets the tpe hyerarchy from a specified start type to a specidied stop type.
        /// </summary>
        /// <returns>Array containing the type in the hierarchy.</returns>
        internal static Type[] GetHierarchy(Type startType, Type stopType)
        {
            // Pushes startType first and stopType last, and ToArray enumerates in pop order, so
            // stopType comes first and is included: for C : B : MyObject, GetHierarchy(C,
            // MyObject) gives [MyObject, B, C].
            var stack = new Stack<Type>();
            GetHierarchy(startType, stopType, ref stack);
            return stack.ToArray();
        }

        static void GetHierarchy(Type startType, Type stopType, ref Stack<Type> stack)
        {
            // stopType must be startType or one of its ancestors. Otherwise the walk passes
            // System.Object, pushes a null base type and throws NullReferenceException on the next
            // BaseType access.
            if (stopType == startType)
                stack.Push(startType);
            else
            {
                stack.Push(startType);
                GetHierarchy(startType.BaseType, stopType, ref stack);
            }
        }

        /// <summary>
        /// Rewards the parent class of the type that have define the TableAttribute.
        /// </summary>
        /// <returns>MySystem.Data.DBTableAttribute defined type.</returns>
        internal static Type RewardSeekDBTableDefinedType(Type type)
        {
            // Searches upward and returns the nearest class carrying DBTableAttribute, possibly
            // type itself. Reaching MyObject ends the search with null, so MyObject's own
            // attributes are never checked.
            if (type == typeof(MyObject))
                return null;
            else if (DBTableAttribute.IsDefined(type))
                return type;
            else
                return RewardSeekDBTableDefinedType(type.BaseType);
        }

        /// <summary>
        /// Gets a list of sign tables on a type.
        /// </summary>
        /// <param name="type">Type to analyze.</param>
        /// <returns>A list of strings naming the tables.</returns>
        internal static List<String> GetSignTables(Type type)
        {
            if (!MyObject.IsMyObject(type))
                throw new System.Reflection.TargetException("This type in ivalid to do this operation, MyObjectMetadataReader.GetSignTables.");

            var stringList = new List<string>();
            Type defined = RewardSeekDBTableDefinedType(type);

            // With a mapped type on the upward path, the list holds exactly one name. Otherwise
            // every subclass in TypesPool that declares a table is listed, at any depth;
            // IsSubclassOf excludes type itself.
            if (defined != null)
            {
                var att = (DBTableAttribute)defined.GetCustomAttributes(typeof(DBTableAttribute), false)[0];
                stringList.Add(att.TableName);
            }
            else
            {
                List<Type> availables = new List<Type>();
                availables.AddRange(new TypesPool());
                
                foreach (Type item in availables)
                    if (item.IsSubclassOf(type))
                        if (DBTableAttribute.IsDefined(item))
                        {
                            var att = (DBTableAttribute)item.GetCustomAttributes(typeof(DBTableAttribute), false)[0];
                            stringList.Add(att.TableName);
                        }
            }
            return stringList;
        }

        /// <summary>
        /// Builds the query that discovers the real type of an instance of an abstract type.
        /// </summary>
        /// <param name="type">Abstract type to build the query for.</param>
        /// <returns>Returns the query containing the {CLAUSULE} mark to replace.</returns>
        internal static StringBuilder GetDiscoverTypeQuery(Type type)
        {
            if (!type.IsAbstract)
                throw new TargetException("This method can be used by abstract types only.");

            var sqlCache = SelectQueryCache.Instance();

            // The cache key is "Discover." plus the full type name, and a hit returns the builder
            // held by SelectQueryCache.
            if (sqlCache.Contains("Discover." + type.FullName))
                return sqlCache["Discover." + type.FullName];
            else
            {
                List<string> signTables = MetadataReader.GetSignTables(type);

                if (signTables.Count == 0)
                    throw new System.Data.InvalidConstraintException("The current assembly don't have a table in this type hyerarchy.");

                var stb = new StringBuilder();

                // Each sign table adds one branch, joined with UNION, and the doubled braces make
                // AppendFormat emit the literal mark {CLAUSULE}. Tables A and B give: SELECT id,
                // class_name FROM A WHERE id={CLAUSULE} UNION SELECT id, class_name FROM B WHERE
                // id={CLAUSULE}.
                for (int i = 0; i < signTables.Count; i++)
                    if (i == 0)
                        stb.AppendFormat("{0}SELECT id, class_name FROM {1} WHERE id={{CLAUSULE}}", "", signTables[i]);
                    else
                        stb.AppendFormat("{0}SELECT id, class_name FROM {1} WHERE id={{CLAUSULE}}", " UNION ", signTables[i]); ;

                return stb;
            }
        }

        /// <summary>
        /// Gets the real type beloging to the specified instance identificator.
        /// </summary>
        /// <param name="id">Instance identificator to seek.</param>
        /// <returns>Returns the real type of the object identified by the specified id.</returns>
        internal static Type GetRealTypeOf(Type type, Guid id, System.Data.IDbTransaction trx)
        {
            DBEngine cmd = DBEngine.GetInstance(trx);
            // The parameter name is the configured prefix plus id, built through Field.
            // StringBuilder.Replace substitutes it for every mark, so all UNION branches share
            // this one parameter.
            string parameterName = new Field("id").GetParameterName();
            cmd.CommandText = GetDiscoverTypeQuery(type).Replace("{CLAUSULE}", parameterName).ToString();
            IDataParameter param = cmd.CreateParameter();
            param.ParameterName = parameterName;
            param.Value = id.ToString();
            cmd.Parameters.Add(param);

            try
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                        return new TypesPool()[Convert.ToString(reader[Global.CLASS_NAME])];
                    else
                        throw new NullReferenceException("MyObjectMetadataReader.GetRealTypeOf causes exception by id that not addressing a real type.");
                }
            }
            catch (Exception ex)
            {
                // The NullReferenceException for a missing row is thrown inside this try, so
                // callers see InvalidOperationException both for an unknown id and for a failed
                // query, with the original exception as the inner one.
                throw new InvalidOperationException("MyObjectMetadataReader.GetRealTypeOf causes exception on data base operations.", ex);
            }
        }

        internal static List<string> ExtractAllFieldsOnHyerarchy(Type startType)
        {
            if (!startType.IsSubclassOf(typeof(MyObject)))
                throw new ArgumentException("startType don't inherits MyObject.");

            // Collects column names from DBFieldAttribute on the members declared at each level,
            // base first and fields before properties within a level. DataOperations flags are
            // ignored, and repeated names are kept.
            Type[] stack = GetHierarchy(startType, typeof(MyObject));

            List<string> strList = new List<string>();
            BindingFlags flg = BindingFlags.Public | BindingFlags.Instance |
                BindingFlags.DeclaredOnly | BindingFlags.NonPublic;

            foreach (Type type in stack)
            {
                #region Fields
                FieldInfo[] fields = type.GetFields(flg);

                foreach (FieldInfo field in fields)
                    if (DBFieldAttribute.IsDefined(field))
                    {
                        DBFieldAttribute att = (DBFieldAttribute)field.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                        strList.Add(att.FieldName);
                    }
                #endregion
                #region Propeties
                PropertyInfo[] properties = type.GetProperties(flg);

                foreach (PropertyInfo property in properties)
                    if (DBFieldAttribute.IsDefined(property))
                    {
                        DBFieldAttribute att = (DBFieldAttribute)property.GetCustomAttributes(typeof(DBFieldAttribute), false)[0];
                        strList.Add(att.FieldName);
                    }
                #endregion
            }
            return strList;
        }



        /// <summary>
        /// Gathers, level by level and base first, the instance fields whose declared type passes
        /// MyObject.IsMyObject.
        /// </summary>
        internal static FieldInfo[] GetMyObjectFields(Type type)
        {
            var retVal = new List<FieldInfo>();
            foreach (Type t in MetadataReader.GetHierarchy(type, typeof(MyObject)))
                foreach (FieldInfo f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
                    if (MyObject.IsMyObject(f.FieldType))
                        retVal.Add(f);
            return retVal.ToArray();
        }

        /// <summary>
        /// For each mapped type, base first, keys a new Table for its table name to a dictionary
        /// from each FieldNameAttribute's Key to its column name. A Key repeated on one type makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        internal static Dictionary<Table, Dictionary<KeyField, string>> GetTableAndKeyFieldNames(Type type)
        {
            var retVal = new Dictionary<Table, Dictionary<KeyField, string>>();
            foreach (Type t in MetadataReader.GetHierarchy(type, typeof(MyObject)))
                if (DBTableAttribute.IsDefined(t))
                {
                    var att = (DBTableAttribute)t.GetCustomAttributes(typeof(DBTableAttribute), false)[0];
                    var table = new Table(att.TableName);
                    retVal.Add(table, new Dictionary<KeyField, string>());
                    foreach (FieldNameAttribute fna in FieldNameAttribute.GetDefinedAttributes(t))
                        retVal[table].Add(fna.Key, fna.FieldName);
                }
            return retVal;
        }

        /// <summary>
        /// Finds the Field whose object-side name matches fieldName ignoring case, fills Lenght and
        /// AllowNull from the live table schema and returns a memberwise copy. Returns null when no
        /// member matches. DataColumn.MaxLength is -1 for columns without a length limit, which
        /// matches Field's default.
        /// </summary>
        public static Field GetFieldSchema<T>(string fieldName)
            where T : MyObject
        {
            var objModel = InternalObjBuilder.GetReadStructure(typeof(T), DataOperations.All);
            foreach (Table table in objModel)
                foreach (Field field in table)
                    if (string.Compare(field.NameOnObject, fieldName, true) == 0)
                    {
                        // The schema column is looked up by database name, not object name, and
                        // both values are written to the structure's own Field before it is
                        // cloned.
                        var schema = SchemaCatcher.GetTableSchema(table.Name);
                        field.Lenght = schema.Columns[field.Name].MaxLength;
                        field.AllowNull = schema.Columns[field.Name].AllowDBNull;
                        return field.Clone() as Field;
                    }
            return null;
        }
    }
}

/*
 * Names the table in which a class or struct is stored. The attribute may be applied several
 * times. Lookups see only attributes declared directly on the type, never on its base types.
 */
using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Defines in which table will be stored the custom object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class DBTableAttribute : Attribute
    {
        private String tableName;

        /// <summary>
        /// Gets the name of table.
        /// </summary>
        public string TableName { get { return tableName; } }
        /// <summary>
        /// Creates a instance of DBTableAttribute passing a name to the table.
        /// </summary>
        /// <param name="tableName">The name of the table in database.</param>
        public DBTableAttribute(string tableName)
        {
            this.tableName = tableName;
        }
        public static bool IsDefined(Type type)
        {
            // With inherit set to false, a subclass without its own DBTableAttribute reports false
            // even if its base type has one.
            return type.GetCustomAttributes(typeof(DBTableAttribute), false).Length > 0;
        }
        public static DBTableAttribute GetDefinedAttribute(Type type)
        {
            // When several tables are declared, this returns only the first one reflection yields,
            // and null when there are none.
            Object[] attribute = type.GetCustomAttributes(typeof(DBTableAttribute), false);
            if (attribute.Length == 0)
            {
                return null;
            }
            return attribute[0] as DBTableAttribute;
        }
    }
}

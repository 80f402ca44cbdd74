/*
 * Declares a base attribute that pairs a database column name with a KeyField role. Subclasses fix
 * the role and reuse the protected generic helpers for typed lookups. All lookups also search
 * attributes inherited from base types. The non-generic lookups match any subclass of this
 * attribute.
 */
using System;

namespace ZALNOMEX.LightOne
{
    public class FieldNameAttribute : Attribute
    {
        public KeyField Key { get; protected set; }
        public String FieldName { get; protected set; }
        protected FieldNameAttribute(String fieldName, KeyField key)
        {
            // A null, empty or whitespace-only name is rejected with ArgumentNullException.
            if (String.IsNullOrWhiteSpace(fieldName))
            {
                throw new ArgumentNullException("fieldName");
            }
            this.FieldName = fieldName;
            this.Key = key;
        }
        public static Boolean IsDefined(Type type)
        {
            return Attribute.IsDefined(type, typeof(FieldNameAttribute));
        }
        protected static Boolean IsDefined<T>(Type type) where T : FieldNameAttribute
        {
            return Attribute.IsDefined(type, typeof(T));
        }
        public static FieldNameAttribute GetDefinedAttribute(Type type)
        {
            // When several attributes are found, only the first one returned by reflection is
            // used, and null is returned when there are none.
            Object[] attribute = type.GetCustomAttributes(typeof(FieldNameAttribute), true);
            if (attribute.Length == 0)
            {
                return null;
            }
            return attribute[0] as FieldNameAttribute;
        }
        public static FieldNameAttribute[] GetDefinedAttributes(Type type)
        {
            return (FieldNameAttribute[])type.GetCustomAttributes(typeof(FieldNameAttribute), true);
        }
        protected static T GetDefinedAttribute<T>(Type type) where T : FieldNameAttribute
        {
            Object[] attribute = type.GetCustomAttributes(typeof(T), true);
            if (attribute.Length == 0)
            {
                return null;
            }
            return attribute[0] as T;
        }
    }
}

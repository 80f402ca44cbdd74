/*
 * Marks the column that stores an object's class name, defaulting to "class_name". Subclasses
 * inherit the attribute. The hiding static members match only ClassNameAttribute, so an
 * IdAttribute on the same type does not count.
 */
using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Defines in which field of a object will be stored the class name.
    /// The inherited objects will stored their class full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class ClassNameAttribute : FieldNameAttribute
    {
        /// <summary>
        /// Default Constructor, defines the name of field as "class_name"
        /// </summary>
        public ClassNameAttribute()
            : base("class_name", KeyField.ClassName)
        { }
        /// <summary>
        /// Creates a instance of ClassNameAttribute defining the field name.
        /// </summary>
        /// <param name="fieldName">the name of field in database table.
        /// <remarks>Exists some restrictions to define a name for field. None or empty string are not allowed.
        /// </remarks>
        /// </param>
        public ClassNameAttribute(String fieldName)
            : base(fieldName, KeyField.ClassName)
        { }
        /// <summary>
        /// This method hides the base IsDefined, which would also return true for any other
        /// FieldNameAttribute subclass on the type, such as IdAttribute.
        /// </summary>
        public static new Boolean IsDefined(Type type)
        {
            return IsDefined<ClassNameAttribute>(type);
        }
        /// <summary>
        /// Returns null when neither the type nor any of its base types carries the attribute.
        /// </summary>
        public static new ClassNameAttribute GetDefinedAttribute(Type type)
        {
            return GetDefinedAttribute<ClassNameAttribute>(type);
        }
    }
}

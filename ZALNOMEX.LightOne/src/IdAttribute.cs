/*
 * Marks the column that stores an object's Id, defaulting to "id". Subclasses inherit the
 * attribute. The hiding static helpers match only IdAttribute rather than any FieldNameAttribute.
 */
using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Define in which field the Id of lightOne object will be stored. This attribute is inheritable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class IdAttribute : FieldNameAttribute
    {
        /// <summary>
        /// Defines the Id name in database table.
        /// </summary>
        public IdAttribute()
            : base("id", KeyField.ID)
        { }
        /// <summary>
        /// Defines the Id name in database table.
        /// </summary>
        /// <param name="fieldName">The name of Id field in table.</param>
        public IdAttribute(string fieldName)
            : base(fieldName, KeyField.ID)
        { }
        /// <summary>
        /// This method hides the base IsDefined, so a ClassNameAttribute alone on the type yields
        /// false here.
        /// </summary>
        public static new Boolean IsDefined(Type type)
        {
            return IsDefined<IdAttribute>(type);
        }
        public static new IdAttribute GetDefinedAttribute(Type type)
        {
            return GetDefinedAttribute<IdAttribute>(type);
        }
    }
}

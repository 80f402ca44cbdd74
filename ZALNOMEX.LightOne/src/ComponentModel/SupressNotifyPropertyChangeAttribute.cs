/*
 * Marker attribute for properties, checked through IsDefined by a plain reflection test that
 * includes attributes inherited from overridden properties.
 */
using System;
using System.Reflection;

namespace ZALNOMEX.LightOne.ComponentModel
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SupressNotifyPropertyChangeAttribute : Attribute
    {
        public static Boolean IsDefined(PropertyInfo info)
        {
            return Attribute.IsDefined(info, typeof(SupressNotifyPropertyChangeAttribute));
        }
    }
}

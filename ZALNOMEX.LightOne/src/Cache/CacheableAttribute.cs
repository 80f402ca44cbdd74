using System;

namespace ZALNOMEX.LightOne.Cache
{
    /// <summary>
    /// Indicates that a specified database object can have it's objects cached by lightone engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class CacheableAttribute : Attribute
    {
        int lifeTime;
        
        /// <summary>
        /// Gets or sets the lifetime of a cache node. When zero, the cached alive will be as long as the object perests in managed memory.
        /// </summary>
        public int LifeTime
        {
            get { return lifeTime; }
            set { lifeTime = value; }
        }
        
        /// <summary>
        /// Gets or sets the cache mode to usage in a specified MyObject.
        /// </summary>
        public CacheMode Mode { get; set; }

        /// <summary>
        /// Instancies the attribute to adorn a class definition.
        /// </summary>
        public CacheableAttribute()
        {
            this.Mode = CacheMode.Strong;
            this.lifeTime = 0;
        }

        /// <summary>
        /// Gets a boolean indicating if the CacheableAttribute is defined for the informed type.
        /// </summary>
        /// <param name="type">Type to verify.</param>
        /// <returns>Returns the operation resul.</returns>
        public static bool IsDefined(Type type)
        {
            return type != null ? type.GetCustomAttributes(typeof(CacheableAttribute), true).Length > 0 : false;
        }

        /// <summary>
        /// Gets a boolean indicating if the CacheableAttribute is defined for the informed object.
        /// </summary>
        /// <param name="o">Object instance to verify.</param>
        /// <returns>Returns the operation resul.</returns>
        public static bool IsDefined(object o)
        {
            return o != null ? IsDefined(o.GetType()) : false;
        }

        /// <summary>
        /// Gets the Cacheable attribute decorating the class.
        /// </summary>
        /// <param name="type">Type to get information.</param>
        /// <returns>Returns the attribute information.</returns>
        public static CacheableAttribute GetDefinedAttribute(Type type)
        {
            object[] attributes = type.GetCustomAttributes(typeof(CacheableAttribute), true);
            if (attributes.Length == 0)
                return null;
            return attributes[0] as CacheableAttribute;
        }
    }
}

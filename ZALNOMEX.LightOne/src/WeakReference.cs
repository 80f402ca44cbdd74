/*
 * Provides a typed wrapper over the framework WeakReference so callers read the target as T
 * without casting at each use. The object cache keeps its weakly held objects through this type.
 */
using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// A generic wraper class for custom objects over .NET WeakReference class
    /// </summary>
    /// <typeparam name="T">the weak object type</typeparam>
    public sealed class WeakReference<T> : WeakReference
    {
        /// <summary>
        /// Gets or Sets the Target
        /// </summary>
        new public T Target
        {
            get
            {
                // After the target is collected, base.Target is null, so a reference-type T yields
                // null. Check IsAlive first and keep the returned value, because collection can
                // happen between two reads.
                return (T)base.Target;
            }
            set
            {
                base.Target = value;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">The target object.</param>
        public WeakReference(T target) : base(target) { }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">The target object.</param>
        /// <param name="trackRessurection">Indicates how the weak reference should be tracked.</param>
        /// <remarks>
        /// If the trackResurrection argument is true, the WeakReference object is tracked after the object's finalization. 
        /// If trackResurrection is false, the WeakReference object is only tracked until the object is finalized.
        /// </remarks>
        public WeakReference(T target, bool trackRessurection) : base(target, trackRessurection) { }
    }
}

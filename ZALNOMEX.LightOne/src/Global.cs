/*
 * Field positions for the id and the class name, and reflection flags reaching public and
 * non-public instance members.
 */
using System;
using System.Reflection;

namespace ZALNOMEX.LightOne
{
    internal static class Global
    {
        public const Int32 ID = 0;
        public const Int32 CLASS_NAME = 1;

        public const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    }
}

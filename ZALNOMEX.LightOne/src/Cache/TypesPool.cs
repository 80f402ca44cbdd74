/*
 * Builds a process-wide lookup of business types by scanning folders when the class is first used.
 * The static constructor walks the dynamic directory, the base directory and the folder of this
 * assembly with all their subfolders, loads each .exe and then each .dll it finds, and records
 * every type implementing IMyObject, keyed by full name, in one static dictionary. Folders that
 * GetFolderTree cannot list, and assemblies that fail to load or inspect, are skipped without
 * error. Instances keep no state of their own and act as an ICollection<Type> view over that
 * shared dictionary. The static Load methods only force the scan to have run.
 */
#region Using
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Collections;
#endregion

namespace ZALNOMEX.LightOne.Cache
{
    /// <summary>
    /// Every instance reads and writes the same static classes dictionary, so an Add or Remove
    /// through one instance is seen by all others and by the indexer.
    /// </summary>
    internal sealed class TypesPool : ICollection<Type>
    {
        #region Fields
        /// <summary>
        /// Maps a type's FullName to the type; when two assemblies define the same full name, the
        /// first one scanned keeps the entry.
        /// </summary>
        private static Dictionary<String, Type> classes;
        #endregion

        /// <summary>
        /// IndexerName gives the compiled indexer the name GetItem; an unknown key throws
        /// KeyNotFoundException from the dictionary.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("GetItem")]
        public Type this[string key]
        {
            get
            {
                return classes[key];
            }
        }

        /// <summary>
        /// Runs once, before the first use of any TypesPool member. Roots are searched in the order
        /// dynamic directory, base directory, then this assembly's folder, so a type name found in
        /// an earlier root wins.
        /// </summary>
        static TypesPool()
        {
            classes = new Dictionary<string, Type>();
            List<string> list = new List<string>();
            // Each root sits in its own try, so a failure while computing or walking one root
            // still lets the others be searched.
            try
            {
                list.AddRange(GetFolderTree(AppDomain.CurrentDomain.DynamicDirectory));
            }
            catch { }

            try
            {
                list.AddRange(GetFolderTree(AppDomain.CurrentDomain.BaseDirectory));
            }
            catch { }

            try
            {
                list.AddRange(GetFolderTree(Path.GetDirectoryName(typeof(TypesPool).Assembly.Location)));
            }
            catch { }

            // Roots can overlap, for example when the base directory is also this assembly's
            // folder, so a folder may be scanned twice; the ContainsKey check in FillList keeps
            // duplicates out of the dictionary.
            foreach (string folder in list)
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    foreach (string file in Directory.GetFiles(folder, "*.exe"))
                    {
                        try
                        {
                            Assembly asm = Assembly.LoadFrom(file);
                            FillList(classes, asm);
                        }
                        catch { }
                    }
                    foreach (string file in Directory.GetFiles(folder, "*.dll"))
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    Assembly asm = Assembly.LoadFrom(file);
                                    FillList(classes, asm);
                                }
                                catch { }                            
                            }
                        }
                        catch { }
                    }
                }
            }            
        }

        /// <summary>
        /// Pre-order depth-first walk that returns each readable path followed by all its readable
        /// descendants, for example root, root\a, root\a\x, root\b. Null or empty paths are
        /// skipped.
        /// </summary>
        private static string[] GetFolderTree(params string[] paths)
        {
            List<string> list = new List<string>();

            if (paths.Length > 0)
            {
                foreach (string str in paths)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            string[] dirs = Directory.GetDirectories(str);
                            // If GetDirectories throws, the catch drops this path together with
                            // its whole subtree, because neither the Add nor the recursion runs.
                            list.Add(str); // only a folder that can be read
                            if (dirs.Length > 0)
                                list.AddRange(GetFolderTree(dirs));
                        }
                    }
                    catch { }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Adds to the shared classes dictionary each type of the assembly that implements
        /// IMyObject. A full name that is already present is kept and not overwritten.
        /// </summary>
        private static void FillList(IDictionary<string, Type> list, Assembly assembly)
        {
            Type[] types;
            // GetTypes fails as a whole when any single type cannot be loaded. The catch falls
            // back to the partial array carried by the exception, whose failed slots are null.
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray(); // the types that could be loaded
            }
            foreach (Type model in types)
            {
                // The interface is matched by its full name and no other filter applies, so
                // abstract classes implementing IMyObject are recorded too.
                if(model.GetInterface(typeof(IMyObject).FullName) != null)
                    if(!classes.ContainsKey(model.FullName))
                        classes.Add(model.FullName, model);
            }
        }

        /// <summary>
        /// Constructing an instance triggers the static scan if it has not run yet.
        /// </summary>
        public TypesPool()
        {
        }

        /// <summary>
        /// Its signature fits WaitCallback. Touching the type runs the scan on this thread, and
        /// then the AutoResetEvent passed as state is signalled so a waiting thread knows the scan
        /// has finished. A null or differently typed state makes the cast throw.
        /// </summary>
        public static void Load(Object stateInfo)
        {
            ((AutoResetEvent)stateInfo).Set();
        }

        /// <summary>
        /// Does nothing itself; calling it only forces the static constructor, and so the whole
        /// scan, to run on the calling thread.
        /// </summary>
        public static void Load()
        {
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a type with the same FullName is already
        /// present, whereas the scan skips such duplicates.
        /// </summary>
        public void Add(Type item)
        {
            classes.Add(item.FullName, item);
        }

        /// <summary>
        /// Obsolete as an error, so a direct call does not compile; the body can only be reached
        /// through the ICollection&lt;Type&gt; interface.
        /// </summary>
        [Obsolete("Don't use this method the collection is read only.", true)]
        public void Clear()
        {
            classes.Clear();
        }

        /// <summary>
        /// Does a linear search of the values and compares Type objects, whereas Remove looks up by
        /// FullName key.
        /// </summary>
        public bool Contains(Type item)
        {
            return classes.ContainsValue(item);
        }

        /// <summary>
        /// Values are copied in dictionary order; the array needs room for Count items starting at
        /// arrayIndex, or the copy throws.
        /// </summary>
        public void CopyTo(Type[] array, int arrayIndex)
        {
            classes.Values.CopyTo(array, arrayIndex);
        }

        public void CopyTo(Type[] array)
        {
            classes.Values.CopyTo(array, 0);
        }

        public int Count
        {
            get { return classes.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Removes by FullName, so any stored type with that full name is removed even when it is a
        /// different Type object. Returns false when the name is not present.
        /// </summary>
        public bool Remove(Type item)
        {
            return classes.Remove(item.FullName);
        }

        /// <summary>
        /// Enumerates the live dictionary values; an Add or Remove during the enumeration makes the
        /// next MoveNext throw.
        /// </summary>
        public IEnumerator<Type> GetEnumerator()
        {
            return classes.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return classes.Values.GetEnumerator();
        }
    }
}

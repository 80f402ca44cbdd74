using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace ZALNOMEX.LightOne.Cache
{
    /// <summary>
    /// Represents a database structure cache.
    /// </summary>
    /// <remarks>
    /// Cached schemas are a Microsoft .Net Framework DataTable objects.
    /// </remarks>
    internal sealed class SchemaCache : ICollection<DataTable>
    {
        
        static Dictionary<string, DataTable> schemas;

        /// <summary>
        /// Initiazlizes the caching contained here.
        /// </summary>
        static SchemaCache()
        {
            schemas = new Dictionary<string, DataTable>();
        }

        /// <summary>
        /// Gets the schema of the table identified by the informed name.
        /// </summary>
        /// <param name="tableName">Name of the table to retrieve the schema information.</param>
        /// <returns>Returns a Microsoft .Net Framework DataTable</returns>
        [IndexerName("GetItem")]
        public DataTable this[string tableName]
        {
            get
            {
                return schemas[tableName];
            }
        }

        /// <summary>
        /// Returns a boolean indicating if the schema information is registered on cache.
        /// </summary>
        /// <param name="tableName">Name of the table to query.</param>
        /// <returns>Returns the operation result.</returns>
        public bool ContainsKey(string tableName)
        {
            return schemas.ContainsKey(tableName);
        }

        /// <summary>
        /// Adds a new table schema on cache.
        /// </summary>
        /// <param name="item">Table to save on cache.</param>
        public void Add(DataTable item)
        {
            schemas.Add(item.TableName, item);
        }

        /// <summary>
        /// Clears all cached tables schemas.
        /// </summary>
        public void Clear()
        {
            schemas.Clear();
        }

        /// <summary>
        /// Verifies if a table is stored in cache.
        /// </summary>
        /// <param name="item">Table to search for.</param>
        /// <returns>Returns the opertion result.</returns>
        public bool Contains(DataTable item)
        {
            return schemas.ContainsValue(item);
        }

        /// <summary>
        /// Copies the cached tables schemas to an array indexed by the parameter informed.
        /// </summary>
        /// <param name="array">The array to fill</param>
        /// <param name="arrayIndex">Index to start to fill.</param>
        public void CopyTo(DataTable[] array, int arrayIndex)
        {
            schemas.Values.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the cached tables schemas to an array.
        /// </summary>
        /// <param name="array">The array to fill</param>
        public void CopyTo(DataTable[] array)
        {
            schemas.Values.CopyTo(array, 0);
        }

        /// <summary>
        /// Gets the quantity of tables cached.
        /// </summary>
        public int Count
        {
            get { return schemas.Count; }
        }

        /// <summary>
        /// Gets a boolean indicating if the LightOne can remove and install tables in cache.
        /// </summary>
        public bool IsReadOnly
        {
            //Allways it will true
            get { return true; }
        }

        /// <summary>
        /// Removes a specified table of the cache.
        /// </summary>
        /// <param name="item">Table information to remove in cache.</param>
        /// <returns>Returns the operation result.</returns>
        public bool Remove(DataTable item)
        {
            return schemas.Remove(item.TableName);
        }

        /// <summary>
        /// Gets a IEnumerator to navigate by cached items.
        /// </summary>
        /// <returns>Returns a enumerator instance.</returns>
        public IEnumerator<DataTable> GetEnumerator()
        {
            return schemas.Values.GetEnumerator();
        }

        /// <summary>
        /// Gets a IEnumerator to navigate by cached items.
        /// </summary>
        /// <returns>Returns a enumerator instance.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return schemas.Values.GetEnumerator();
        }
    }
}

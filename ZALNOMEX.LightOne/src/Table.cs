/*
 * Holds the fields of one database table as an ordered collection that can be looked up by
 * position or by field name. The list and the dictionary are kept in step on every add and remove.
 * Adding a field assigns its Index to its list position. Clone copies the fields, so a copy's
 * values and collections are its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZALNOMEX.LightOne
{
    internal sealed class Table : ICollection<Field>, ICloneable
    {
        /// <summary>
        /// This is the table's position within its owning structure, assigned by code outside this
        /// class.
        /// </summary>
        private int index;
        private string name;

        private List<Field> indexedFields;
        private Dictionary<string, Field> namedFields;

        #region Public Properties and Methods
        internal int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        [IndexerName("GetItem")]
        public Field this[int index]
        {
            get
            {
                return indexedFields[index];
            }
        }
        [IndexerName("GetItem")]
        public Field this[string key]
        {
            get
            {
                return namedFields[key];
            }
        }
        public Table(string name)
        {
            // A null or empty name throws ArgumentNullException, but a whitespace-only name is
            // accepted.
            if (name == null || name == String.Empty)
            {
                throw new ArgumentNullException();
            }
            this.name = name;
            this.indexedFields = new List<Field>();
            this.namedFields = new Dictionary<string, Field>();
        }
        #endregion
        public override string ToString()
        {
            return Name;
        }
        #region ICollection<Field>, ICloneable Members
        /// <summary>
        /// Field names must be unique within a table, because a duplicate name makes the dictionary
        /// throw ArgumentException, before the list takes the field.
        /// </summary>
        public void Add(Field item)
        {
            lock (this.indexedFields)
            {
                this.namedFields.Add(item.Name, item);
                this.indexedFields.Add(item);
                // IndexOf returns the first equal item, so a new unique field gets the last
                // position; for example, the third field added gets Index 2.
                item.Index = this.indexedFields.IndexOf(item);
            }
        }
        /// <summary>
        /// Unlike Add, this method takes no lock, and it assigns each field's Index from the list
        /// after the whole range has been appended.
        /// </summary>
        public void AddRange(IEnumerable<Field> collection)
        {
            this.indexedFields.AddRange(collection);
            foreach (Field field in collection)
            {
                this.namedFields.Add(field.Name, field);
                field.Index = this.indexedFields.IndexOf(field);
            }
        }
        public void Clear()
        {
            lock (this.indexedFields)
            {
                this.indexedFields.Clear();
                this.namedFields.Clear();
            }
        }
        public bool Contains(Field item)
        {
            return indexedFields.Contains(item);
        }
        public void CopyTo(Field[] array, int arrayIndex)
        {
            this.indexedFields.CopyTo(array, arrayIndex);
        }
        public void CopyTo(Field[] array)
        {
            this.indexedFields.CopyTo(array);
        }
        public Field[] ToArray()
        {
            return this.indexedFields.ToArray();
        }
        public bool IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Fields after the removed one keep their old Index values, so Index can stop matching
        /// their list position.
        /// </summary>
        public bool Remove(Field item)
        {
            bool result;
            lock (this.indexedFields)
            {
                this.namedFields.Remove(item.Name);
                result = this.indexedFields.Remove(item);
            }
            return result;
        }
        public void RemoveAt(int index)
        {
            // An index outside 0 to Count-1 throws ArgumentOutOfRangeException before any change
            // is made.
            if (index >= 0 && index < this.indexedFields.Count)
            {
                lock (this.indexedFields)
                {
                    this.namedFields.Remove(this.indexedFields[index].Name);
                    this.indexedFields.RemoveAt(index);
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("Index less than 0(zero) or upper than list.count.");
            }
        }
        public int Count
        {
            get { return this.indexedFields.Count; }
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.indexedFields.GetEnumerator();
        }
        IEnumerator<Field> IEnumerable<Field>.GetEnumerator()
        {
            return this.indexedFields.GetEnumerator();
        }
        /// <summary>
        /// Copies each field, so that adding to, removing from or setting values on the clone leaves
        /// the original as it is.
        /// </summary>
        public object Clone()
        {
            Table clone = (Table)MemberwiseClone();
            clone.indexedFields = this.indexedFields.ConvertAll(f => (Field)f.Clone());
            clone.namedFields = clone.indexedFields.ToDictionary(f => f.Name);
            return clone;
        }

        #endregion
    }
}

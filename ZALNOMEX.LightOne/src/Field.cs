using ZALNOMEX.LightOne.Data;
using System;
using System.ComponentModel;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Represents a database field information that mantain the value target of database operations.
    /// </summary>
    public sealed class Field : ICloneable
    {
        int index;
        string name;
        DataOperations operations;
        object value;
        int lenght;
        bool allowNull;
        string nameOnObject;

        /// <summary>
        /// Instanciates a new Field designated by its fields index.
        /// </summary>
        /// <param name="name">Name to the new field.</param>
        internal Field(string name)
        {
            if (name == null || name == String.Empty)
                throw new ArgumentNullException();
            this.name = name;
            this.lenght = -1;
        }

        internal int Index
        {
            set { this.index = value; }
            get { return this.index; }
        }

        /// <summary>
        /// Gets the name of the field in database layer.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the operations allowed on this field.
        /// </summary>
        public DataOperations Operations
        {
            internal set { this.operations = value; }
            get { return this.operations; }
        }

        internal object Value
        {
            set { this.value = value; }
            get { return this.value; }
        }

        /// <summary>
        /// Gets the lenght defined on database by this field.
        /// </summary>
        [DefaultValue(-1)]
        public int Lenght
        {
            internal set { this.lenght = value; }
            get { return this.lenght; }
        }

        /// <summary>
        /// Gets a boolean indicating if this field allows null values in database tables.
        /// </summary>
        public bool AllowNull
        {
            internal set { this.allowNull = value; }
            get { return this.allowNull; }
        }

        /// <summary>
        /// Gets the name of the field on the object model.
        /// </summary>
        public string NameOnObject
        {
            internal set { this.nameOnObject = value; }
            get { return this.nameOnObject; }
        }
        
        /// <summary>
        /// Rewards the concatenated parameter name.
        /// </summary>
        internal string GetParameterName()
        {
            return Configuration.Instance().ParameterPrefix + this.name;
        }

        /// <summary>
        /// Gets the field name.
        /// </summary>
        /// <returns>Field name.</returns>
        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Gets the type of the custom object value holded by this field.
        /// </summary>
        public new Type GetType()
        {
            Type t = null;
            try { t = this.value.GetType(); }
            catch { return base.GetType(); }
            return t;
        }

        /// <summary>
        /// Creates a clone of the current instance.
        /// </summary>
        /// <returns>Returns a new cloned instance containing the same field properties.</returns>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}

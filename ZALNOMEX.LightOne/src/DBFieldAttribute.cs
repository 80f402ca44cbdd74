#region Using
using System;
using System.Data;
using System.Data.Common;
#endregion

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Use this attribute for rename your class fields. 
    /// Only the properties and fields with the use of MyObjectUse can be persist.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class DBFieldAttribute : Attribute
    {
        #region Fields

        private string fieldName;
        private int maxLenght;
        private bool allowNull;
        private DataOperations dataOperations;
        #endregion 

        #region Constructors

        /// <summary>
        /// Default constructor of field atrribute.
        /// </summary>
        /// <param name="fieldName">Original name of field.</param>
        public DBFieldAttribute(string fieldName)
		{
            this.fieldName = fieldName;
            this.dataOperations = DataOperations.All;
            this.maxLenght = 0;
            this.allowNull = true;
		}

        #endregion

        #region Properties
         
        /// <summary>
        /// The name of property/field to be rename.
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
        }

        /// <summary>
        /// Only use with string fields.
        /// </summary>
        public int MaxLenght
        {
            get { return maxLenght; }
            set { maxLenght = value; }
        }

        /// <summary>
        /// Whether a property/field allow null.
        /// </summary>
        public bool AllowNull
        {
            get { return allowNull; }
            set { allowNull = value; }
        }

        /// <summary>
        /// Declare which dataOperation can be performed with this field.
        /// </summary>
        public DataOperations DataOperations
        {
            get { return dataOperations; }
            set { dataOperations = value; }
        }

        #endregion

        #region Methods
        public static bool IsDefined(System.Reflection.MemberInfo memberInfo)
        {
            return Attribute.IsDefined(memberInfo, typeof(DBFieldAttribute));
        }

        public static DBFieldAttribute GetDefinedAttribute(System.Reflection.MemberInfo memberInfo)
        {
            object[] list = memberInfo.GetCustomAttributes(typeof(DBFieldAttribute), true);
            if (list.Length == 0)
                return null;
            else
                return list[0] as DBFieldAttribute;
        }    
        #endregion
    }
}

using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Indica ao <c>LightOne Framework</c> que naquela propriedade, deverá ser armazenado o valor deste scope.
    /// O <c>scope</c> é o último scope que o objeto foi persistido.
    /// Caso o nome do campo não seja passado, então "last_persistence" é assumido.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public sealed class LastPersistenceAttribute : FieldNameAttribute
    {
        #region Constructores
        /// <summary>
        /// Inicializa uma nova instância de FieldName pelo nome especificado.
        /// O <c>scope</c> é o último scope que o objeto foi persistido.
        /// </summary>
        public LastPersistenceAttribute()
            : base("last_persistence", KeyField.LastPersistence)
        { }

        /// <summary>
        /// Inicializa uma nova instância de FieldName pelo nome especificado.
        /// O <c>scope</c> é o último scope que o objeto foi persistido.
        /// </summary>
        /// <param name="fieldName"></param>
        public LastPersistenceAttribute(String fieldName)
            : base(fieldName, KeyField.LastPersistence)
        { }
        #endregion

        #region Métodos
        /// <summary>
        /// Verifica se um tipo possui definido um LastPersistenceAttribute
        /// </summary>
        /// <param name="type">O tipo que será feita a verificação, caso o tipo for null, então, ele lança uma exceção</param>
        /// <returns>Retorna <value>true</value> caso o tipo possua definido algum <c>LastPersistenceAttribute</c></returns>
        public static bool IsDefined(Type type)
        {
            return IsDefined<LastPersistenceAttribute>(type);
        }

        /// <summary>
        /// Retorna o LastPersistenceAttribute definido do tipo
        /// </summary>
        /// <param name="type">O tipo definido</param>
        /// <returns>Nome</returns>
        public static new LastPersistenceAttribute GetDefinedAttribute(Type type)
        {
            return GetDefinedAttribute<LastPersistenceAttribute>(type);
        }
        #endregion
    }
}

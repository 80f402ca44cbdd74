using System;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Represents an altualization Oquery definin a type T by a query.
    /// </summary>
    /// <typeparam name="T">Type to seek.</typeparam>
    public sealed class Oquery<T> : Oquery where T : MyObject
    {
        /// <summary>
        /// Creates an Oquery instance.
        /// </summary>
        public Oquery() : base() { }

        /// <summary>
        /// Creates an Oquery instance.
        /// </summary>
        /// <param name="expression">Expression to apply at where clause.</param>
        public Oquery(string expression) : this() { }

        /// <summary>
        /// Creates an Oquery isntance containing inner Oqueries.
        /// </summary>
        /// <param name="inner">Oquery contained to express one or more issues to the query.</param>
        public Oquery(Oquery inner) : this() { }

        /// <summary>
        /// Creates an Oquery isntance containing inner Oqueries and an expression.
        /// </summary>
        /// <param name="inner">Oquery contained to express one or more issues to the query.</param>
        public Oquery(string expression, Oquery inner) : this() { }

        /// <summary>
        /// Builds a sql expression.
        /// </summary>
        /// <returns>Returns an instance of StringBuilder containing the sql expression generated.</returns>
        public override string ToSqlString()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}

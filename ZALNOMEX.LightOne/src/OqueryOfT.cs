using System;
using System.Text;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Represents an altualization Oquery definin a type T by a query.
    /// </summary>
    /// <typeparam name="T">Type to seek.</typeparam>
    public sealed class Oquery<T> : Oquery where T : MyObject
    {
        private string expression;
        private Oquery inner;

        /// <summary>
        /// Creates an Oquery instance.
        /// </summary>
        public Oquery() : base() { }

        /// <summary>
        /// Creates an Oquery instance.
        /// </summary>
        /// <param name="expression">Expression to apply at where clause.</param>
        public Oquery(string expression) : this() { this.expression = expression; }

        /// <summary>
        /// Creates an Oquery isntance containing inner Oqueries.
        /// </summary>
        /// <param name="inner">Oquery contained to express one or more issues to the query.</param>
        public Oquery(Oquery inner) : this() { this.inner = inner; }

        /// <summary>
        /// Creates an Oquery isntance containing inner Oqueries and an expression.
        /// </summary>
        /// <param name="inner">Oquery contained to express one or more issues to the query.</param>
        public Oquery(string expression, Oquery inner) : this()
        {
            this.expression = expression;
            this.inner = inner;
        }

        /// <summary>
        /// Builds a sql expression.
        /// </summary>
        /// <returns>Returns the sql expression generated.</returns>
        public override string ToSqlString()
        {
            StringBuilder sql = new StringBuilder().AppendFormat(BASE_SELECT, MetadataReader.ExtractMainTable(typeof(T)));
            if (expression != null)
                sql.Append(" WHERE ").Append(expression);
            if (inner != null)
                sql.Append(" UNION ").Append(inner.ToSqlString());
            return sql.ToString();
        }
    }
}

/*
 * Serves as the abstract base for object queries. Subclasses produce SQL via ToSqlString, and
 * BASE_SELECT selects id and class_name from the table given to its {0} placeholder.
 */
namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// This abstract class provide basic functions to simply objects queries.
    /// </summary>
    public abstract class Oquery
    {
        protected const string BASE_SELECT = "SELECT id, class_name FROM {0}";
        // abstract functions
        public abstract string ToSqlString();
        // construction
        /// <summary>
        /// Constructor to base class inheritance.
        /// </summary>
        protected Oquery() { }
    }
}

using System.Data;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Generic delete interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IDelete<out T> where T : MyObject
    {
        /// <summary>
        /// Method for deleting a mytype instance.
        /// </summary>
        void Delete();
    
        /// <summary>
        /// Method for deleting a mytype instance in a transaction.
        /// </summary>
        /// <param name="trx">Transaction.</param>
        void Delete(IDbTransaction trx);
    }
}

using System.Data;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Generic save interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISave<out T> where T : MyObject
    {
        /// <summary>
        /// Method for saving mytype instance.
        /// </summary>
        void Save();

        /// <summary>
        /// Method for saving mytype instance in a transaction
        /// </summary>
        /// <param name="trx">Transaction.</param>
        void Save(IDbTransaction trx);
    }
}

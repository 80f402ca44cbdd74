using System.Data;

namespace ZALNOMEX.LightOne
{    
    /// <summary>
    /// Generic interface.
    /// </summary>
    /// <typeparam name="T">A class that implements IMyObject.</typeparam>
    public interface ILoad<out T> where T : MyObject
    {
        /// <summary>
        /// Method for loading a mytype instance.
        /// </summary>
        void Load();

        /// <summary>
        /// Method for loading a mytype instance in a transaction.
        /// </summary>
        /// <param name="trx">Transaction.</param>
        void Load(IDbTransaction trx);
    }
}

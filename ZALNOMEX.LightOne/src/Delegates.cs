#region Using
using System.Data;
#endregion

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// A standard transaction delegate.
    /// </summary>
    public delegate void TransactionHandler(IDbTransaction trx);
    /// <summary>
    /// A standard MyObject delegate.
    /// </summary>
    public delegate void MyObjectTransactionHandler(MyObject sender, IDbTransaction trx);
}

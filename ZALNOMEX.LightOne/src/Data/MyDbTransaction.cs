using System;
using System.Data;
using ZALNOMEX.LightOne.Cache;

namespace ZALNOMEX.LightOne.Data
{
    /// <summary>
    /// Estende a classe <strong>System.Data.IDbTransaction</strong>.
    /// </summary>
    public sealed class MyDbTransaction : System.Data.Common.DbTransaction
    {
        /// <summary>
        /// Ocorre antes da transação ser efetivada.
        /// </summary>
        public event EventHandler Commiting;
        /// <summary>
        /// Ocorre depois da transação ser efetivada.
        /// </summary>
        public event EventHandler Commited;
        /// <summary>
        /// Ocorre antes da transação ser abortada.
        /// </summary>
        public event EventHandler Rollbacking;
        /// <summary>
        /// Ocorre depois da transação ser abortada.
        /// </summary>
        public event EventHandler Rollbacked;
        /// <summary>
        /// Ocorre depois da transação ser efetivada ou abortada.
        /// </summary>
        public event EventHandler Concluded;

        private IDbTransaction trx;
        private MyObjectsSlot slot;
        internal MyObjectsSlot Slot
        {
            get
            {
                if (slot == null)
                    slot = new MyObjectsSlot();
                return slot;
            }
        }


        internal MyDbTransaction(IDbTransaction trx)
        {
            if (trx == null)
                throw new ArgumentNullException("Base transaction in MyDbTransaction cannot be null.");
            this.trx = trx;
        }

        internal IDbTransaction InnerTransaction
        {
            get { return trx; }
        }

        /// <summary>
        /// Efetiva a transação
        /// </summary>
        public override void Commit()
        {
            if (Commiting != null)
                Commiting(this, new EventArgs());
            trx.Commit();
            if (Commited != null)
                Commited(this, new EventArgs());
            if (Concluded != null)
                Concluded(this, new EventArgs());
        }

        /// <summary>
        /// Objeto <strong>IDbConnection</strong> associado à instância de <strong>MyDbTransaction</strong>.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                return trx.Connection;
            }
        }

        /// <summary>
        /// Obtém o System.Data.IsolationLevel desta transação.
        /// </summary>
        public override IsolationLevel IsolationLevel
        {
            get
            {
                return trx.IsolationLevel;
            }
        }

        /// <summary>
        /// Trata um request de abortar a transação
        /// </summary>
        public override void Rollback()
        {
            if (Rollbacking != null)
                Rollbacking(this, new EventArgs());
            trx.Rollback();
            if (Rollbacked != null)
                Rollbacked(this, new EventArgs());
            if (Concluded != null)
                Concluded(this, new EventArgs());
        }

        /// <summary>
        /// Libera a transação; Dispose() e um bloco using chegam aqui.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.slot != null)
                slot.Dispose();
            trx.Dispose();
        }

        protected override System.Data.Common.DbConnection DbConnection
        {
            get { return trx.Connection as System.Data.Common.DbConnection; }
        }
    }
}

/*
 * Opens a TransactionScope only when no ambient transaction exists and, on disposal, completes it
 * if Commit was called before, else lets it roll back. Under an existing transaction it creates
 * nothing, so Commit and Dispose leave that transaction alone.
 */
namespace Galvetix.Base.Transactions
{
    using System.Transactions;

    public class TransactionWrapper : ITransactionWrapper, System.IDisposable
    {
        private TransactionScope _scope;

        private bool _disposed;

        private bool _commit;

        public TransactionWrapper()
        {
            if (System.Transactions.Transaction.Current == null)
                this._scope = new TransactionScope();
        }

        private void DisposeInternal()
        {
            if (this._scope != null)
            {
                if (this._commit)
                    this._scope.Complete();
                this._scope.Dispose();
                // Cleared so a later DisposeInternal call cannot complete or dispose the scope
                // twice.
                this._scope = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                    this.DisposeInternal();

                this._disposed = true;
            }
        }

        public void Commit()
        {
            this._commit = true;
        }
    }
}

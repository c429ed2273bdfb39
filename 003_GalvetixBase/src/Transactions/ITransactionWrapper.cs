/*
 * Transaction scope that is committed explicitly and released through Dispose.
 */
using System;

namespace Galvetix.Base.Transactions
{
    public interface ITransactionWrapper : IDisposable
    {
        void Commit();
    }
}

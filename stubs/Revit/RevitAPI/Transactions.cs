// Stand-in for Revit's Autodesk.Revit.DB.Transaction and TransactionGroup: one transaction at a
// time is open in a document; groups nest around transactions. A rollback undoes every change
// made since the start.
using System;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    /// <summary>
    /// Not an attribute: [Transaction(...)] on a class means Autodesk.Revit.Attributes'
    /// TransactionAttribute.
    /// </summary>
    public class Transaction
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int start;

        public Transaction(Document document, string name)
        {
            this.document = document;
            Name = name;
        }

        internal string Name { get; private set; }

        public TransactionStatus GetStatus() => status;

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized || document.OpenTransaction != null)
            {
                throw new InvalidOperationException($"Transaction \"{Name}\" cannot start: it has run already or another transaction is open.");
            }
            document.OpenTransaction = this;
            start = document.UndoCount;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public TransactionStatus Commit()
        {
            return End(TransactionStatus.Committed);
        }

        public TransactionStatus RollBack()
        {
            return End(TransactionStatus.RolledBack);
        }

        private TransactionStatus End(TransactionStatus result)
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException($"Transaction \"{Name}\" has not started.");
            }
            if (result == TransactionStatus.RolledBack)
            {
                document.UndoTo(start);
            }
            document.OpenTransaction = null;
            return status = result;
        }
    }

    /// <summary>
    /// Binds the transactions run inside it: Assimilate keeps them as one operation, RollBack undoes
    /// them all. A group still started when disposed is rolled back.
    /// </summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int start;

        public TransactionGroup(Document document, string name)
        {
            this.document = document;
            Name = name;
        }

        internal string Name { get; }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized || document.OpenTransaction != null)
            {
                throw new InvalidOperationException($"Transaction group \"{Name}\" cannot start: it has run already or a transaction is open.");
            }
            start = document.UndoCount;
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Assimilate()
        {
            if (status != TransactionStatus.Started || document.OpenTransaction != null)
            {
                throw new InvalidOperationException($"Transaction group \"{Name}\" is not started or still has an open transaction.");
            }
            return status = TransactionStatus.Committed;
        }

        /// <summary>
        /// A transaction still open inside the group is rolled back with it.
        /// </summary>
        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started)
            {
                throw new InvalidOperationException($"Transaction group \"{Name}\" has not started.");
            }
            document.OpenTransaction?.RollBack();
            document.UndoTo(start);
            return status = TransactionStatus.RolledBack;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
            {
                RollBack();
            }
        }
    }
}

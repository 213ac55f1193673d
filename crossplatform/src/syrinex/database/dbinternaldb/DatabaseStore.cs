/*
 * Wraps one database file connection opened through a DBInterface and exposes five table helpers
 * (Pages, Records, Blobs, Changes, Sequences) built over that same interface, which take the
 * connection and transaction on each call. In read-write mode a long-lived transaction stays open.
 * Static factories choose the file and mode: create a new segment file, open a copy of a range
 * file, or open a range file read-only or read-write. Each factory stamps Timestamp from the
 * file's last write time. Work runs through RunInTransaction under SyncRoot, Suspend and Resume
 * must alternate, and attach, script, table-creation and maintenance statements all require that
 * no transaction be open.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using syrinex;
using syrinex.orm;
using syrinex.orm.dbinterface;

namespace syrinex.database.dbinternaldb
{
    /// <summary>
    /// Shares SyncRoot with its base class, so every lock below serializes against other users of
    /// that base.
    /// </summary>
    internal class DatabaseStore : DbStoreBase, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor; the helper holds no connection of its own and is
        /// handed one per call.
        /// </summary>
        public VfsNodeStore Pages
        {
            get
            {
                return this._pages;
            }
            private set
            {
                this._pages = value;
            }
        }

        public NodeRepository Records
        {
            get
            {
                return this._records;
            }
            private set
            {
                this._records = value;
            }
        }

        public MountRepository Blobs
        {
            get
            {
                return this._blobs;
            }
            private set
            {
                this._blobs = value;
            }
        }

        public LedgerStore Changes
        {
            get
            {
                return this._changes;
            }
            private set
            {
                this._changes = value;
            }
        }

        /// <summary>
        /// Built with a starting value that the constructor reads from the database in auto-commit
        /// mode, and 0 otherwise.
        /// </summary>
        public SequencedLinkStore Sequences
        {
            get
            {
                return this._sequences;
            }
            private set
            {
                this._sequences = value;
            }
        }

        /// <summary>
        /// Unix seconds of the file's last write time, set by each factory after construction; a
        /// directly constructed instance keeps the default 0.
        /// </summary>
        public long Timestamp
        {
            get
            {
                return this._timestamp;
            }
            private set
            {
                this._timestamp = value;
            }
        }

        /// <summary>
        /// Order matters: the connection is opened, then any attach happens, then the transaction
        /// starts, because AttachDatabase refuses to run while a transaction exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DatabaseStore(string path, TransactionalDbStore transactionalStore, DBOpenMode openMode, string attachPath, DBInterface dbInterface, bool autoCommit) : base(path, dbInterface)
        {
            this._path = path;
            this._transactionalStore = transactionalStore;
            this._openMode = openMode;
            this._dbInterface = dbInterface;
            this._autoCommit = autoCommit;
            this._suspended = false;
            // Opened before anything else, since attach, transaction and the sequence read below
            // all use it.
            this._connection = dbInterface.MakeDBConn(path, openMode);
            this._connection.Open();
            if (openMode == DBOpenMode.ReadWrite)
            {
                try
                {
                    // _transaction is still null at this point, so AttachDatabase's no-transaction
                    // check passes.
                    if (attachPath != null)
                    {
                        this.AttachDatabase(attachPath);
                    }
                    this._transaction = this._connection.BeginTransaction();
                }
                catch (Exception)
                {
                    this._connection.Close();
                    throw;
                }
            }
            else
            {
                if (attachPath != null)
                {
                    this.AttachDatabase(attachPath);
                }
                // Read-only stores never hold a transaction, so later calls receive null for it.
                this._transaction = null;
            }
            this.Pages = new VfsNodeStore(dbInterface);
            this.Records = new NodeRepository(dbInterface);
            this.Blobs = new MountRepository(dbInterface);
            this.Changes = new LedgerStore(dbInterface);
            // Only OpenCopy passes autoCommit true. Only then is the next id read through the open
            // connection and transaction to seed Sequences.
            long sequenceStart = autoCommit ? this.ReadNextIdWithPrefix(this._connection, this._transaction, Module.ac<string>(-881787708)) : 0L;
            this.Sequences = new SequencedLinkStore(dbInterface, sequenceStart);
        }

        /// <summary>
        /// Commits the TransactionalDbStore first, then the local transaction. Nested finally
        /// blocks still dispose the transaction and close and dispose the connection when a commit
        /// throws, and the commit's exception still propagates.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._transactionalStore.CommitTransaction();
                if (this._transaction != null)
                {
                    this._transaction.Commit();
                }
            }
            finally
            {
                try
                {
                    if (this._transaction != null)
                    {
                        this._transaction.Dispose();
                    }
                    // Cleared so code that checks for a null transaction sees the store as having
                    // none.
                    this._transaction = null;
                }
                finally
                {
                    try
                    {
                        this._connection.Close();
                    }
                    finally
                    {
                        this._connection.Dispose();
                        // Any later member that uses the connection would dereference null.
                        this._connection = null;
                    }
                }
            }
        }

        /// <summary>
        /// Throws on a second Suspend without a Resume between them. The flag is set before the
        /// transaction check, so read-only stores become suspended too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Suspend()
        {
            lock (this.SyncRoot)
            {
                if (this._suspended)
                {
                    throw new Exception(Module.v<string>(1321411216));
                }
                this._suspended = true;
                if (this._transaction == null)
                {
                    return;
                }
                // Same order as Dispose: the TransactionalDbStore commits before the local
                // transaction. Afterwards _transaction is null, so the no-transaction operations
                // below become allowed.
                this._transactionalStore.CommitTransaction();
                this._transaction.Commit();
                this._transaction.Dispose();
                this._transaction = null;
            }
        }

        /// <summary>
        /// Pairs with Suspend and throws if the store is not suspended. Only read-write stores get
        /// a new transaction, so a read-only store stays without one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Resume()
        {
            lock (this.SyncRoot)
            {
                if (!this._suspended)
                {
                    throw new Exception(Module.z<string>(-1876178423));
                }
                this._suspended = false;
                if (this._openMode == DBOpenMode.ReadWrite)
                {
                    this._transaction = this._connection.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// Builds a new, empty segment store and refuses to overwrite an existing segment file. The
        /// segment data path is attached in the constructor, so that file must already exist or
        /// AttachDatabase throws. Auto-commit is off, so Sequences starts at 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DatabaseStore CreateStore(long segmentId, DataPathResolver paths, TransactionalDbStore transactionalStore, DBInterface dbInterface)
        {
            string text = paths.GetSegmentFilePath(segmentId);
            string text2 = paths.GetSegmentDataPath(segmentId);
            if (System.IO.File.Exists(text))
            {
                throw new Exception(Module.ac<string>(113023200) + text + Module.r<string>(-1743704964));
            }
            DatabaseStore store = new DatabaseStore(text, transactionalStore, DBOpenMode.ReadWrite, text2, dbInterface, false);
            // Runs inside the transaction the constructor began and is not committed here.
            store.InitializeTables();
            FileInfo fileInfo = new FileInfo(text);
            store.Timestamp = UnixTime.ToUnixSeconds(fileInfo.LastWriteTimeUtc);
            return store;
        }

        /// <summary>
        /// Copies the range file to the segment file path, then renames the copy to the index path,
        /// so the range file stays untouched and the store works on the copy. File.Copy and
        /// File.Move throw if their destination already exists. This is the only factory with
        /// auto-commit on.
        /// </summary>
        internal static DatabaseStore OpenCopy(long segmentId, long revision, DataPathResolver paths, TransactionalDbStore transactionalStore, DBInterface dbInterface)
        {
            string text = paths.GetRangeFilePath(segmentId, revision);
            string text2 = paths.GetSegmentIndexPath(segmentId);
            string text3 = paths.GetSegmentDataPath(segmentId);
            string text4 = paths.GetSegmentFilePath(segmentId);
            File.Copy(text, text4);
            File.Move(text4, text2);
            DatabaseStore store = new DatabaseStore(text2, transactionalStore, DBOpenMode.ReadWrite, text3, dbInterface, true);
            FileInfo fileInfo = new FileInfo(text2);
            store.Timestamp = UnixTime.ToUnixSeconds(fileInfo.LastWriteTimeUtc);
            return store;
        }

        /// <summary>
        /// Opens the range file in place with no attach, no transaction and auto-commit off.
        /// </summary>
        internal static DatabaseStore OpenReadOnly(long segmentId, long revision, DataPathResolver paths, TransactionalDbStore transactionalStore, DBInterface dbInterface)
        {
            string text = paths.GetRangeFilePath(segmentId, revision);
            DatabaseStore store = new DatabaseStore(text, transactionalStore, DBOpenMode.ReadOnly, null, dbInterface, false);
            FileInfo fileInfo = new FileInfo(text);
            store.Timestamp = UnixTime.ToUnixSeconds(fileInfo.LastWriteTimeUtc);
            return store;
        }

        /// <summary>
        /// Edits the range file in place. Changes reach disk only through Suspend, Dispose or an
        /// explicit commit, because auto-commit is off.
        /// </summary>
        internal static DatabaseStore OpenReadWrite(long segmentId, long revision, DataPathResolver paths, TransactionalDbStore transactionalStore, DBInterface dbInterface)
        {
            string text = paths.GetRangeFilePath(segmentId, revision);
            DatabaseStore store = new DatabaseStore(text, transactionalStore, DBOpenMode.ReadWrite, null, dbInterface, false);
            FileInfo fileInfo = new FileInfo(text);
            store.Timestamp = UnixTime.ToUnixSeconds(fileInfo.LastWriteTimeUtc);
            return store;
        }

        /// <summary>
        /// Pages creates its schema and the other four helpers are emptied. The version record is
        /// then written with SchemaVersion and the true flag, on the constructor's transaction.
        /// </summary>
        private void InitializeTables()
        {
            this.Pages.CreateSchema(this._connection, this._transaction);
            this.Records.Purge(this._connection, this._transaction);
            this.Blobs.Purge(this._connection, this._transaction);
            this.Changes.ClearAll(this._connection, this._transaction);
            this.Sequences.Purge(this._connection, this._transaction);
            this.WriteVersionRecord(this._connection, this._transaction, DatabaseStore.SchemaVersion, true);
        }

        /// <summary>
        /// Reads the stored version and applies each step whose threshold exceeds it, in ascending
        /// order. For example, a stored 5 runs only the below-6 and below-7 steps and then writes
        /// 7. The below-2 step runs only on the WPF platform. Nothing is committed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpgradeSchema(int newValue)
        {
            int num = this.ReadSchemaVersion(this._connection, this._transaction);
            if (num < 2 && syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.WPF)
            {
                this.ExecuteCommand(this._connection, this._transaction, Module.r<string>(1643522637));
                this.ExecuteCommand(this._connection, this._transaction, Module.u<string>(998330220));
                this.ExecuteCommand(this._connection, this._transaction, Module.ad<string>(1202331371));
                this.ExecuteCommand(this._connection, this._transaction, Module.u<string>(1603313711));
                this.ExecuteCommand(this._connection, this._transaction, Module.q<string>(1161528246));
                this.ExecuteCommand(this._connection, this._transaction, Module.z<string>(1188505516));
                this.ExecuteCommand(this._connection, this._transaction, Module.aa<string>(-24329403));
                this.ExecuteCommand(this._connection, this._transaction, Module.z<string>(907544537));
            }
            if (num < 4)
            {
                // Writes version 4 with the false flag, unlike the true used by InitializeTables.
                this.WriteVersionRecord(this._connection, this._transaction, 4, false);
            }
            if (num < 5)
            {
                this.ExecuteCommand(this._connection, this._transaction, Module.r<string>(2136212791));
                this.ExecuteCommand(this._connection, this._transaction, Module.u<string>(-1105375539));
                this.ExecuteCommand(this._connection, this._transaction, Module.z<string>(-1121513000));
                this.ExecuteCommand(this._connection, this._transaction, Module.v<string>(-1476920439));
            }
            if (num < 6)
            {
                // newValue is used only here, formatted with the invariant culture so that, for
                // example, 12 always becomes "12" regardless of locale.
                string text = Module.ab<string>(1169135426) + newValue.ToString(CultureInfo.InvariantCulture) + Module.q<string>(-823925452);
                this.ExecuteCommand(this._connection, this._transaction, text);
            }
            if (num < 7)
            {
                this.ExecuteCommand(this._connection, this._transaction, Module.ac<string>(-806689308));
            }
            // Always ends by recording SchemaVersion (7), even when the stored version was already
            // current.
            this.WriteVersionRecord(this._connection, this._transaction, DatabaseStore.SchemaVersion, false);
        }

        internal string GetPath()
        {
            return this._path;
        }

        /// <summary>
        /// The action gets the current transaction, which is null for read-only or suspended
        /// stores. With auto-commit on, a successful action is committed (TransactionalDbStore
        /// first) and a fresh transaction begun, so _transaction stays non-null. If the action
        /// throws, no commit happens and the transaction stays open.
        /// </summary>
        internal void RunInTransaction(Action<DBConn, DBTxn> action)
        {
            lock (this.SyncRoot)
            {
                action(this._connection, this._transaction);
                if (this._autoCommit && this._transaction != null)
                {
                    this._transactionalStore.CommitTransaction();
                    this._transaction.Commit();
                    this._transaction.Dispose();
                    this._transaction = this._connection.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// The script file must exist. Its path is canonicalized, except on iOS with relative
        /// repository paths, where the raw path is passed. Runs only with no open transaction,
        /// which means a read-only or suspended store.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ExecuteScriptFile(string scriptPath)
        {
            if (!File.Exists(scriptPath))
            {
                throw new Exception(Module.v<string>(-823260547) + scriptPath + Module.ad<string>(1421216130));
            }
            string text = PathNormalizer.ToCanonicalPath(scriptPath);
            if (syrinex.platform.PlatformSupport.CurrentPlatformKind == syrinex.platform.PlatformKind.IOS && syrinex.platform.PlatformSupport.UsesRelativeRepoPaths)
            {
                text = scriptPath;
            }
            lock (this.SyncRoot)
            {
                if (this._transaction != null)
                {
                    throw new Exception(Module.ad<string>(1912992768));
                }
                using (DBCmd dbcmd = this._dbInterface.MakeDBCmd(Module.ae<string>(-389338278)))
                {
                    dbcmd.SetConnection(this._connection);
                    dbcmd.AddStringParam(Module.z<string>(2059188773), text);
                    dbcmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Requires no open transaction, like ExecuteScriptFile, and shares its exception message
        /// with RunMaintenance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CreateTables()
        {
            lock (this.SyncRoot)
            {
                if (this._transaction != null)
                {
                    throw new Exception(Module.aa<string>(665795934));
                }
                using (DBCmd dbcmd = this._dbInterface.MakeDBCmd(Module.u<string>(253948226)))
                {
                    dbcmd.SetConnection(this._connection);
                    dbcmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// The existence check runs outside the lock. The constructor calls this before its
        /// transaction starts, and other callers must first Suspend a read-write store.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AttachDatabase(string databasePath)
        {
            if (!File.Exists(databasePath))
            {
                throw new Exception(Module.r<string>(-1622404412) + databasePath + Module.ac<string>(1898962531));
            }
            lock (this.SyncRoot)
            {
                if (this._transaction != null)
                {
                    throw new Exception(Module.ae<string>(1224720042));
                }
                using (DBCmd dbcmd = this._dbInterface.MakeDBCmd(Module.q<string>(-1501309624)))
                {
                    dbcmd.SetConnection(this._connection);
                    dbcmd.AddStringParam(Module.q<string>(819900853), databasePath);
                    dbcmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Needs the same transaction-free state as CreateTables and fails with the same message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RunMaintenance()
        {
            lock (this.SyncRoot)
            {
                if (this._transaction != null)
                {
                    throw new Exception(Module.aa<string>(665795934));
                }
                using (DBCmd dbcmd = this._dbInterface.MakeDBCmd(Module.w<string>(-807519725)))
                {
                    dbcmd.SetConnection(this._connection);
                    dbcmd.ExecuteNonQuery();
                }
            }
        }

        private string _path;

        private TransactionalDbStore _transactionalStore;

        private DBOpenMode _openMode;

        private DBInterface _dbInterface;

        /// <summary>
        /// Decides whether RunInTransaction commits after each action and whether Sequences is
        /// seeded from the database.
        /// </summary>
        private bool _autoCommit;

        /// <summary>
        /// Pairs Suspend with Resume; each throws when called out of turn.
        /// </summary>
        private bool _suspended;

        private DBConn _connection;

        /// <summary>
        /// Null for read-only stores, while suspended and after Dispose; the attach, script, create
        /// and maintenance methods require it to be null.
        /// </summary>
        private DBTxn _transaction;

        private VfsNodeStore _pages;

        private NodeRepository _records;

        private MountRepository _blobs;

        private LedgerStore _changes;

        private SequencedLinkStore _sequences;

        private long _timestamp;

        /// <summary>
        /// Matches the highest threshold in UpgradeSchema and is written by both InitializeTables
        /// and UpgradeSchema.
        /// </summary>
        internal static readonly int SchemaVersion = 7;
    }
}

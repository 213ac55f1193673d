/*
 * Opens the database once at construction and, inside a single transaction, either sets up a fresh
 * schema at version 1 or keeps an existing one, leaving a CleanupHelper in Initializer either way.
 */
using System;
using syrinex.orm.dbinterface;

internal class StoreInitializer : DbStoreBase, IDisposable {

	public CleanupHelper Initializer { get; private set; }

	public StoreInitializer(string fn, DBInterface fo) : base(fn, fo) {
		RunInTransaction(InitializeSchema);
	}

	private void CreateSchema(DBConn conn, DBTxn txn) {
		Initializer = new CleanupHelper(DbInterface);
		Initializer.DeleteAll(conn, txn);
		WriteVersionRecord(conn, txn, 1, true);
	}

	private void OpenExisting(DBConn conn, DBTxn txn, int version) {
		Initializer = new CleanupHelper(DbInterface);
	}

	/// <summary>
	/// Holds SyncRoot for the whole call and commits only if the action returns normally. If the
	/// action throws, it rolls back and the exception still propagates, and the connection is
	/// closed in every case.
	/// </summary>
	internal void RunInTransaction(Action<DBConn, DBTxn> action) {
		lock (SyncRoot) {
			using (DBConn conn = DbInterface.MakeDBConn(ConnectionString, DBOpenMode.ReadWrite)) {
				conn.Open();
				try {
					using (DBTxn txn = conn.BeginTransaction()) {
						bool completed = false;
						try {
							action(conn, txn);
							completed = true;
						} finally {
							if (completed) {
								txn.Commit();
							} else {
								txn.Rollback();
							}
						}
					}
				} finally {
					conn.Close();
				}
			}
		}
	}

	public void Dispose() {
	}

	private void InitializeSchema(DBConn conn, DBTxn txn) {
		int version = ReadSchemaVersion(conn, txn);
		if (version < 0) {
			CreateSchema(conn, txn);
			return;
		}
		OpenExisting(conn, txn, version);
	}
}

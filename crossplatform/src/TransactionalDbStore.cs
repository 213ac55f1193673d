/*
 * Keeps one read-write connection open for the store's lifetime and serves id-allocation and
 * name-mapping calls through it. The constructor brings the schema to version 2, by creating it or
 * by upgrading an older one, and commits. After that each accessor locks SyncRoot and begins a
 * transaction if none is open, so changes accumulate until CommitTransaction or Dispose commits
 * them. A failed construction rolls back and closes the connection.
 */
using System;
using System.Runtime.CompilerServices;
using syrinex.filesystem;
using syrinex.logger;
using syrinex.orm.dbinterface;

internal partial class TransactionalDbStore : DbStoreBase, IDisposable {

	#pragma warning disable IDE0069 // Disposable fields should be disposed

	DBConn		    _conn;
	/// <summary>
	/// Null whenever no transaction is open; accessors begin one on demand and CommitTransaction
	/// sets it back to null.
	/// </summary>
	DBTxn		    _txn;

	#pragma warning restore IDE0069 // Disposable fields should be disposed

	IdAllocator		_labelSeq_dbObj;
	StringRegistry	_baseNameAndLocalIdentifierDBObj;

	internal TransactionalDbStore(string fn, DBInterface fo) : 
			base(fn, fo) {
		// Becomes false only after every step through the commit succeeds, so the finally block
		// rolls back and closes the connection on any failure.
		bool dbConnectionActive = true;
		try {
			_conn = fo.MakeDBConn(fn, DBOpenMode.ReadWrite);
			_conn.Open();
			_txn = _conn.BeginTransaction();

			int db_version = ReadSchemaVersion(_conn, _txn);
			
			if (db_version < 0) {
				becomingAutoFilesSetsDegenerate();
			} else {
				MaintainDBVersion(db_version);
			}

			CommitTransaction();
			dbConnectionActive = false;
		} catch (Exception e) when (LogException(e)) {
			
		} finally {
			if (dbConnectionActive) {
				Dispose(false);
			}
		}
	}

#pragma warning disable IDE0051, IDE0060, IDE1006, IDE0059 // Unused params

	/// <summary>
	/// Used as an exception filter: it logs and returns false, so the catch body never runs and the
	/// exception reaches the caller. The filter runs before the finally block unwinds.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	bool
	LogException(Exception e) {
		try {
			Logger.error("FO6", "becomingAutoFilesSetsDegenerate", e);
		} catch (System.Exception) {
			// deliberate failure to prevent logging errors from breaking anything running
		}
		return false;
	}


	public void Dispose() {
		Dispose(true);
	}

	/// <summary>
	/// Each cleanup step sits in its own finally, so the transaction is disposed and the connection
	/// closed and disposed even when commit, rollback or an earlier step throws.
	/// </summary>
	void Dispose(bool ok) {
		try {
			if (ok) {
				_txn?.Commit();
			} else { 
				_txn?.Rollback();
			}
		} finally {
			try {
				_txn?.Dispose();
				_txn = null;
			} finally {
				try {
					_conn?.Close();
				} finally {
					_conn?.Dispose();
					_conn = null;
				}
			}
		}
	}

#pragma warning restore IDE0051, IDE0060, IDE1006, IDE0059

	void
	becomingAutoFilesSetsDegenerate() {
		// Fresh database: allocation starts from id 0, the registry's tables are created, and the
		// version record is written directly at 2.
		_labelSeq_dbObj = new IdAllocator(DbInterface, 0L);
		_labelSeq_dbObj.Reset(_conn, _txn);

		_baseNameAndLocalIdentifierDBObj = new StringRegistry(DbInterface, 0L);
		_baseNameAndLocalIdentifierDBObj.CreateTables(_conn, _txn);

		WriteVersionRecord(_conn, _txn, 2, true);
	}

	///<summary>
	///Call MaintainDBVersion(db_version) once per connect and before doing any work
	///</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	void
	MaintainDBVersion(int db_version) {
		long version_number;
		// The next free id after the stored maximum seeds the allocator, so new ids continue after
		// existing ones.
		version_number = ReadNextIdWithPrefix(_conn, _txn, SYRINEXPath.labelSequenceStmtName);
		_labelSeq_dbObj = new IdAllocator(DbInterface, version_number);
		// Only stores below version 2 get the upgrade statement and have their version row updated
		// to 2; a store already at 2 is read without writes.
		if (db_version < 2) {
			ExecuteCommand(_conn, _txn, LabelSequenceUpgradeStatement);
		}

		version_number = ReadNextIdWithPrefix(_conn, _txn, SYRINEXPath.baseNameAndLocalIdentifierStmtName);
		_baseNameAndLocalIdentifierDBObj = new StringRegistry(DbInterface, version_number);
		if (db_version < 2) {
			WriteVersionRecord(_conn, _txn, 2, false);
		}
	}

	internal void CommitTransaction() {
		lock (SyncRoot) {
			if (_txn != null) {
				_txn.Commit();
				_txn.Dispose();
				_txn = null;
			}
		}
	}

	internal long? AllocateSequence(long version_number, string[] labels) {
		lock (SyncRoot) {
			// The first call after a commit opens a new transaction, which stays open after this
			// method returns.
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _labelSeq_dbObj.FindIdOrNull(_conn, _txn, version_number, labels);
		}
	}

	internal long AllocateSequenceValue(long labelSeqObj, string[] labels) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _labelSeq_dbObj.EnsurePath(_conn, _txn, labelSeqObj, labels);
		}
	}

	internal string[] GetSequenceNames(long entryOid) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			// LoadAncestors returns an id together with the names; this method keeps only the
			// names, while GetSequenceNamesWithId returns both.
			return _labelSeq_dbObj.LoadAncestors(_conn, _txn, entryOid).Item2;
		}
	}

	internal (long, string[]) GetSequenceNamesWithId(long entryOid) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			(long version, string[] enclosure) = _labelSeq_dbObj.LoadAncestors(_conn, _txn, entryOid);
			return (version, enclosure);
		}
	}

	internal long GetSequenceValue(long entryOid) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _labelSeq_dbObj.GetRequiredId(_conn, _txn, entryOid);
		}
	}

	internal long[] GetChildIds(long labelSeqObj) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _labelSeq_dbObj.GetChildIds(_conn, _txn, labelSeqObj);
		}
	}

	internal void SetBaseNameForLocal(string localIdentifier, string baseName) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			_baseNameAndLocalIdentifierDBObj.UpsertPair(_conn, _txn, localIdentifier, baseName);
		}
	}

	internal void SetLocalForBaseName(string baseName, string localIdentifier) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			_baseNameAndLocalIdentifierDBObj.UpsertReversePair(_conn, _txn, baseName, localIdentifier);
		}
	}

	internal string GetLocalForBaseName(string baseName) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _baseNameAndLocalIdentifierDBObj.FindByKey(_conn, _txn, baseName);
		}
	}

	internal string GetBaseNameForLocal(string localIdentifier) {
		lock (SyncRoot) {
			if (_txn == null) {
				_txn = _conn.BeginTransaction();
			}
			return _baseNameAndLocalIdentifierDBObj.FindByAlternateKey(_conn, _txn, localIdentifier);
		}
	}
}

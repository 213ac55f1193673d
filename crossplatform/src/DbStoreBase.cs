/*
 * Shared database helpers for the store classes. Each one runs a single command on a connection
 * and transaction the caller supplies, either reading or writing the schema-version record or
 * reading the next free id from a maximum query. Derived classes own the connection lifetime and
 * lock SyncRoot around their work.
 */
using System;
using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;

internal partial class DbStoreBase {
	protected string ConnectionString;
	protected DBInterface DbInterface;
	protected object SyncRoot = new object();

	public DbStoreBase(string fn, DBInterface fo) {
		ConnectionString = fn;
		DbInterface = fo;
	}

	/// <summary>
	/// Any failure, such as a missing version table or a value that does not parse, yields -1,
	/// which callers treat as a store whose schema still has to be created.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected int ReadSchemaVersion(DBConn conn, DBTxn txn) {
		try {
			using (DBCmd cmd = DbInterface.MakeDBCmd(SchemaVersionQuery)) {
				cmd.SetConnection(conn);
				cmd.SetTransaction(txn);
				return int.Parse(cmd.ExecuteScalar().ToString());
			}
		} catch (Exception) {
			return -1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void WriteVersionRecord(DBConn conn, DBTxn txn, int version, bool create) {
		// True creates the version table and inserts its first row; false only updates the
		// existing row.
		if (create) {
			using (DBCmd cmd = DbInterface.MakeDBCmd(CreateVersionTableStatement)) {
				cmd.SetConnection(conn);
				cmd.SetTransaction(txn);
				cmd.ExecuteNonQuery();
			}
			using (DBCmd cmd = DbInterface.MakeDBCmd(InsertVersionStatement)) {
				cmd.AddLongParam(InsertVersionParameterName, version);
				cmd.SetConnection(conn);
				cmd.SetTransaction(txn);
				cmd.ExecuteNonQuery();
			}
		} else {
			using (DBCmd cmd = DbInterface.MakeDBCmd(UpdateVersionStatement)) {
				cmd.AddLongParam(UpdateVersionParameterName, version);
				cmd.SetConnection(conn);
				cmd.SetTransaction(txn);
				cmd.ExecuteNonQuery();
			}
		}
	}

	protected int ExecuteCommand(DBConn conn, DBTxn txn, string statement) {
		using (DBCmd cmd = DbInterface.MakeDBCmd(statement)) {
			cmd.SetConnection(conn);
			cmd.SetTransaction(txn);
			return cmd.ExecuteNonQuery();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected long ReadNextIdWithPrefix(DBConn conn, DBTxn txn, string name) {
		using (DBCmd cmd = DbInterface.MakeDBCmd(NextIdQueryPrefix + name)) {
			cmd.SetConnection(conn);
			cmd.SetTransaction(txn);
			object result = cmd.ExecuteScalar();
			// A DBNull maximum means no ids are in use yet, so numbering starts at 0; otherwise
			// the maximum plus one is returned, so 41 gives 42.
			if (result == DBNull.Value) {
				return 0L;
			}
			// The value is parsed as int, so a maximum beyond int.MaxValue throws
			// OverflowException.
			return int.Parse(result.ToString()) + 1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected long ReadNextIdFromCounter(DBConn conn, DBTxn txn) {
		using (DBCmd cmd = DbInterface.MakeDBCmd(CounterMaxQuery)) {
			cmd.SetConnection(conn);
			cmd.SetTransaction(txn);
			object result = cmd.ExecuteScalar();
			if (result == DBNull.Value) {
				return 0L;
			}
			return int.Parse(result.ToString()) + 1;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected long ReadNextIdFromSequence(DBConn conn, DBTxn txn) {
		using (DBCmd cmd = DbInterface.MakeDBCmd(SequenceMaxQuery)) {
			cmd.SetConnection(conn);
			cmd.SetTransaction(txn);
			object result = cmd.ExecuteScalar();
			if (result == DBNull.Value) {
				return 0L;
			}
			return int.Parse(result.ToString()) + 1;
		}
	}
}

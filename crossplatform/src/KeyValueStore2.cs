/*
 * Stores string values by key in one table, with ids for new rows drawn from a counter seeded by
 * the constructor. SaveValue acts as an upsert: it tries an update first and inserts only when no
 * row changed. Lookup and delete use the same key parameter, and all calls run on the caller's
 * connection and transaction.
 */
using syrinex.orm.dbinterface;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;

internal class KeyValueStore2
{
	private DBInterface dbInterface;

	private long nextId;

	public KeyValueStore2(DBInterface xml, long nextIdx)
	{
		dbInterface = xml;
		nextId = nextIdx;
	}

	/// <summary>
	/// Returns the counter value from before an atomic increment, so the seed is the first id
	/// handed out.
	/// </summary>
	private long NextId()
	{
		return Interlocked.Increment(ref nextId) - 1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CreateTable(DBConn dbconn, DBTxn txn)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ab<string>(-369395730));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SaveValue(DBConn dbconn, DBTxn txn, string key, string value)
	{
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.aa<string>(-156894126)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			dBCmd.AddStringParam(Module.ac<string>(-708983792), key);
			dBCmd.AddStringParam(Module.w<string>(-1332271247), value);
			// A nonzero row count means the key already existed and was updated, so no insert and
			// no new id are needed.
			if (dBCmd.ExecuteNonQuery() != 0)
			{
				return;
			}
		}
		// Ids are drawn only on this path, so repeated saves of an existing key do not advance the
		// counter.
		long num = NextId();
		using DBCmd dBCmd2 = dbInterface.MakeDBCmd(Module.ac<string>(-1156930067));
		dBCmd2.SetConnection(dbconn);
		dBCmd2.SetTransaction(txn);
		dBCmd2.AddLongParam(Module.t<string>(1260446943), num);
		dBCmd2.AddStringParam(Module.ad<string>(-660166341), key);
		dBCmd2.AddStringParam(Module.ac<string>(344164169), value);
		dBCmd2.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public string GetValue(DBConn dbconn, DBTxn txn, string key)
	{
		string result = null;
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ae<string>(-1399592159)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			dBCmd.AddStringParam(Module.ad<string>(-660166341), key);
			using DbDataReader dbDataReader = dBCmd.ExecuteReader();
			// Returns the first column of the first matching row, or null when the key has no row.
			if (dbDataReader.Read())
			{
				result = dbDataReader.GetString(0);
			}
		}
		return result;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool DeleteValue(DBConn dbconn, DBTxn txn, string key)
	{
		int num;
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.t<string>(-1194761083)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			dBCmd.AddStringParam(Module.r<string>(-692269710), key);
			num = dBCmd.ExecuteNonQuery();
		}
		// True when at least one row was removed; false for a key that has no row.
		return num > 0;
	}
}

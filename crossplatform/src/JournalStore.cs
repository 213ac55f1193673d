/*
 * Writes records with locally numbered ids to one table and reads one back. Ids come from a
 * counter seeded by the constructor rather than from the database, and every method runs on a
 * connection and transaction the caller owns.
 */
using syrinex.orm.dbinterface;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;

internal class JournalStore
{
	private DBInterface dbInterface;

	private long nextId;

	public JournalStore(DBInterface xml, long nextCaId)
	{
		dbInterface = xml;
		nextId = nextCaId;
	}

	/// <summary>
	/// Interlocked.Increment returns the new value, so subtracting 1 gives the value before it.
	/// Seeded with 10, the first call returns 10 and leaves 11, and concurrent callers never get
	/// the same number.
	/// </summary>
	private long NextId()
	{
		return Interlocked.Increment(ref nextId) - 1;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CreateTable(DBConn connection, DBTxn txn)
	{
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.r<string>(1244510232)))
		{
			dBCmd.SetConnection(connection);
			dBCmd.SetTransaction(txn);
			dBCmd.ExecuteNonQuery();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InsertRecord(DBConn connection, DBTxn txn, string url, long keyIssued, long keyExpires)
	{
		// The id is taken before the insert runs, so a failed insert still uses up that number.
		long id = NextId();
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.aa<string>(328896678));
		dBCmd.SetConnection(connection);
		dBCmd.SetTransaction(txn);
		dBCmd.AddLongParam(Module.ac<string>(1533173267), id);
		dBCmd.AddStringParam(Module.w<string>(-1258778106), url);
		dBCmd.AddLongParam(Module.v<string>(1171125883), keyIssued);
		dBCmd.AddLongParam(Module.q<string>(-225380645), keyExpires);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public PageLinkRecord FindRecord(DBConn connection, DBTxn txn)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ab<string>(1089129505));
		dBCmd.SetConnection(connection);
		dBCmd.SetTransaction(txn);
		using DbDataReader dbDataReader = dBCmd.ExecuteReader();
		// Only the first row is read; no row gives null.
		if (dbDataReader.Read())
		{
			PageLinkRecord result = new PageLinkRecord();
			result.Id = dbDataReader.GetInt64(0);
			result.Name = dbDataReader.GetString(1);
			result.ParentId = dbDataReader.GetInt64(2);
			result.Position = dbDataReader.GetInt64(3);

			return result;
		}
		return null;
	}
}

/*
 * Keeps TaskRecord rows in one table and adds linked rows that refer to a record by id.
 * InsertEntry gives a record its id from a counter seeded by the constructor and writes that id
 * back into the object. UpdateEntry then targets the row by that id, so a record must be inserted
 * or loaded before it is updated. InsertLink and InsertStatus take the id as dirId, and all
 * methods run on a connection and transaction the caller supplies.
 */
using syrinex.orm.dbinterface;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;

internal class RecordStore2
{
	private DBInterface dbInterface;

	private long nextId;

	/// <summary>
	/// Read once when the class is first used, then reused by every CreateTable call.
	/// </summary>
	internal static readonly string cachedCommandText = Module.w<string>(1324095776);

	public RecordStore2(DBInterface xml, long nextDirId)
	{
		dbInterface = xml;
		nextId = nextDirId;
	}

	/// <summary>
	/// An atomic increment minus 1 gives the value from before the increment: a seed of 1 yields 1,
	/// then 2.
	/// </summary>
	private long NextId()
	{
		return Interlocked.Increment(ref nextId) - 1;
	}

	public void CreateTable(DBConn dbconn, DBTxn txn)
	{
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(cachedCommandText))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			dBCmd.ExecuteNonQuery();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InsertEntry(DBConn dbconn, DBTxn txn, TaskRecord dirData)
	{
		long id = NextId();
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.aa<string>(-1857717231));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.AddLongParam(Module.z<string>(1133839735), id);
		dBCmd.AddLongParam(Module.z<string>(1773487841), dirData.Priority);
		dBCmd.AddStringParam(Module.ae<string>(1561682347), dirData.Label);
		dBCmd.ExecuteNonQuery();
		// Written back only after the insert succeeds. If the insert throws, dirData.Id keeps its
		// old value even though the counter has already moved on.
		dirData.Id = id;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void UpdateEntry(DBConn dbconn, DBTxn txn, TaskRecord dirData)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.v<string>(1627941518));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.AddLongParam(Module.w<string>(-1215520059), dirData.Priority);
		dBCmd.AddStringParam(Module.v<string>(-576015353), dirData.Label);
		// The id is added last, after the values it sets, and it picks which row is changed.
		dBCmd.AddLongParam(Module.w<string>(1639714707), dirData.Id);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InsertLink(DBConn dbconn, DBTxn txn, string label, long dirId)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.u<string>(694812812));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.AddStringParam(Module.q<string>(-774557421), label);
		dBCmd.AddLongParam(Module.ac<string>(1533173267), dirId);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void InsertStatus(DBConn dbconn, DBTxn txn, SyncOption newTypeId, long dirId)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ae<string>(-628615740));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		// The enum is stored through its int value, widened to a long parameter.
		dBCmd.AddLongParam(Module.aa<string>(-1245653218), (int)newTypeId);
		dBCmd.AddLongParam(Module.z<string>(1133839735), dirId);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DeleteAll(DBConn dbconn, DBTxn txn)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.aa<string>(-233574719));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TaskRecord FindEntry(DBConn dbconn, DBTxn txn)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.u<string>(-98326211));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		using DbDataReader dbDataReader = dBCmd.ExecuteReader();
		TaskRecord result = null;
		// Only the first row is read, and with no row the result stays null. Column 1 is read as a
		// 32-bit int.
		if (dbDataReader.Read())
		{
			result = new TaskRecord();
			result.Id = dbDataReader.GetInt64(0);
			result.Priority = dbDataReader.GetInt32(1);
			result.Label = dbDataReader.GetString(2);
		}
		return result;
	}
}

/*
 * Stores named settings as string pairs and reads them back as LoginRecord objects. SaveSetting
 * tries an update first and inserts only when no row changed, so one call either replaces or adds
 * a setting. GetSetting, GetAllSettings and DeleteSetting read or remove rows by name, all on the
 * caller's connection and transaction. Unlike the other stores, this one keeps no id counter.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;

internal class SettingStore
{
	private DBInterface dbInterface;

	public SettingStore(DBInterface xml)
	{
		dbInterface = xml;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CreateTable(DBConn dbconn, DBTxn txn)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.z<string>(925810236));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.ExecuteNonQuery();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SaveSetting(DBConn dbconn, DBTxn txn, string settingName, string settingValue)
	{
		bool flag = false;
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ab<string>(-1678052693)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			dBCmd.AddStringParam(Module.ae<string>(930313236), settingName);
			dBCmd.AddStringParam(Module.ab<string>(1089786525), settingValue);
			// A nonzero row count means the name already had a row, so the insert below is
			// skipped.
			flag = dBCmd.ExecuteNonQuery() != 0;
		}
		if (!flag)
		{
			using DBCmd dBCmd2 = dbInterface.MakeDBCmd(Module.ad<string>(438708438));
			dBCmd2.SetConnection(dbconn);
			dBCmd2.SetTransaction(txn);
			dBCmd2.AddStringParam(Module.q<string>(-389151734), settingName);
			dBCmd2.AddStringParam(Module.ae<string>(1132070526), settingValue);
			dBCmd2.ExecuteNonQuery();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public LoginRecord GetSetting(DBConn dbconn, DBTxn txn, string settingName)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ad<string>(-315113092));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.AddStringParam(Module.r<string>(1711483985), settingName);
		using DbDataReader dbDataReader = dBCmd.ExecuteReader();
		if (dbDataReader.Read())
		{
			// The first column fills Username and the second fills Value. Only the first matching
			// row is used, and no match returns null.
			return new LoginRecord
			{
				Username = dbDataReader.GetString(0),
				Value = dbDataReader.GetString(1)
			};
		}
		return null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public List<LoginRecord> GetAllSettings(DBConn dbconn, DBTxn txn)
	{
		// Created before the query so the caller gets an empty list, not null, when there are no
		// rows.
		List<LoginRecord> list = new List<LoginRecord>();
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.ab<string>(240426082));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		using DbDataReader dbDataReader = dBCmd.ExecuteReader();
		while (dbDataReader.Read())
		{
			LoginRecord item = new LoginRecord();
			item.Username = dbDataReader.GetString(0);
			item.Value = dbDataReader.GetString(1);
			list.Add(item);
		}

		return list;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void DeleteSetting(DBConn dbconn, DBTxn txn, string settingName)
	{
		using DBCmd dBCmd = dbInterface.MakeDBCmd(Module.u<string>(-153605228));
		dBCmd.SetConnection(dbconn);
		dBCmd.SetTransaction(txn);
		dBCmd.AddStringParam(Module.r<string>(1711483985), settingName);
		// The affected row count is discarded, so deleting a name that has no row does nothing and
		// reports nothing.
		dBCmd.ExecuteNonQuery();
	}
}

/*
 * Brings an existing database up to the current schema and then moves files out of the database
 * directory. BackupAndUpgrade first runs the schema steps inside one transaction through
 * RunInTransaction, so a failing step rolls back every statement before it. Only after that commit
 * does it move matching files and a set of fixed names into a subfolder, then rename one file in
 * place. UpgradeSchema reads a stored version number, applies each step whose threshold is above
 * that number, and asks FindHighestFileNumber for a seed value along the way. Each statement runs
 * through ExecuteNonQuery on the shared connection and transaction.
 */
using syrinex.orm.dbinterface;
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

internal class DatabaseUpgrader
{
	/// <summary>
	/// Folder that holds the database file; every path in this class is built from it.
	/// </summary>
	private string dbDirectory;
	private DBInterface dbInterface;

	internal DatabaseUpgrader(string dbDir, DBInterface xml)
	{
		dbDirectory = dbDir;
		dbInterface = xml;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void BackupAndUpgrade()
	{
		// The upgrade runs before any file is moved, so if it throws, the exception leaves this
		// method and nothing on disk is touched.
		RunInTransaction(Upgrade);
		string text = dbDirectory;
		string text2 = Path.Combine(dbDirectory, Module.ac<string>(-1985001269));
		// Created up front so the later moves have a target even when no matching file exists.
		if (!Directory.Exists(text2))
		{
			Directory.CreateDirectory(text2);
		}
		DirectoryInfo directoryInfo = new DirectoryInfo(text);
		// Only the top level is scanned. For each match, two companion names formed by appending a
		// suffix are moved along with it, and any missing companion is skipped.
		FileInfo[] files = directoryInfo.GetFiles(Module.t<string>(1559274256), SearchOption.TopDirectoryOnly);
		foreach (FileInfo fileInfo in files)
		{
			string name = fileInfo.Name;
			MoveFileIfExists(text, text2, name);
			MoveFileIfExists(text, text2, name + Module.t<string>(1586605680));
			MoveFileIfExists(text, text2, name + Module.ab<string>(1046994473));
		}
		// Fixed names are moved the same way, and each one is skipped when absent.
		MoveFileIfExists(text, text2, Module.u<string>(-718422420));
		MoveFileIfExists(text, text2, Module.u<string>(-186916360));
		MoveFileIfExists(text, text2, Module.aa<string>(1993735279));
		MoveFileIfExists(text, text2, Module.t<string>(1826001498));
		MoveFileIfExists(text, text2, Module.r<string>(2080967185));
		MoveFileIfExists(text, text2, Module.r<string>(-20419500));
		string text3 = Path.Combine(dbDirectory, Module.v<string>(1099831383));
		string text4 = Path.Combine(dbDirectory, Module.r<string>(398374014));
		// This File.Move call has no overwrite flag, so it throws if the source is absent or the
		// target already exists.
		File.Move(text3, text4);
	}

	/// <summary>
	/// Moves a file from sourceDir into tempDir under the same name. It does nothing when the
	/// source is missing and creates tempDir if needed.
	/// </summary>
	private void MoveFileIfExists(string sourceDir, string tempDir, string fileName)
	{
		string text = Path.Combine(sourceDir, fileName);
		if (!File.Exists(text))
		{
			return;
		}
		if (!Directory.Exists(tempDir))
		{
			Directory.CreateDirectory(tempDir);
		}
		string text2 = Path.Combine(tempDir, fileName);
		File.Move(text, text2);
	}

	/// <summary>
	/// Runs one statement on the caller's connection and transaction and returns the affected row
	/// count.
	/// </summary>
	private int ExecuteNonQuery(DBConn dbconn, DBTxn txn, string sql)
	{
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(sql))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			return dBCmd.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Returns 0 unless the first column of the first row of a query is text starting with 'T'.
	/// Otherwise it scans the database folder for matching names, drops the first 5 and last 3
	/// characters of each, and keeps the largest number that parses. Names shorter than 9
	/// characters are skipped so at least one character remains: a 12-character name whose middle
	/// four characters are 0042 yields 42.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private long FindHighestFileNumber(DBConn dbconn, DBTxn txn)
	{
		bool flag = false;
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.q<string>(-1985983561)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			using (DbDataReader dbDataReader = dBCmd.ExecuteReader())
			{
				if (dbDataReader.Read())
				{
					string @string = dbDataReader.GetString(0);
					if (@string != null && @string.Length > 0 && @string[0] == 'T')
					{
						flag = true;
					}
				}
			}
		}
		if (!flag)
		{
			return 0L;
		}
		long num = 0L;
		DirectoryInfo directoryInfo = new DirectoryInfo(dbDirectory);
		FileInfo[] files = directoryInfo.GetFiles(Module.v<string>(-418750479), SearchOption.TopDirectoryOnly);
		foreach (FileInfo fileInfo in files)
		{
			string text = fileInfo.Name;
			if (text.Length < 9)
			{
				continue;
			}
			text = text.Substring(5);
			text = text.Substring(0, text.Length - 3);
			// NumberStyles.None accepts digits only, so a sign, a space or a letter makes the name
			// count for nothing. If no name parses, the result stays 0.
			if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var result) && result > num)
			{
				num = result;
			}
		}
		return num;
	}

	/// <summary>
	/// Applies upgrade steps cumulatively by stored version, since each block runs when the version
	/// is below its threshold. A database at version 5 runs the blocks for below 6, below 7 and
	/// both below-8 blocks, in that order.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void UpgradeSchema(DBConn dbconn, DBTxn txn)
	{
		int num;
		using (DBCmd dBCmd = dbInterface.MakeDBCmd(Module.r<string>(393146218)))
		{
			dBCmd.SetConnection(dbconn);
			dBCmd.SetTransaction(txn);
			// int.Parse throws if the scalar is not integer text, and that exception rolls back
			// the whole transaction.
			num = int.Parse(dBCmd.ExecuteScalar().ToString());
		}
		if (num < 2)
		{
			ExecuteNonQuery(dbconn, txn, Module.u<string>(-1579884436));
			long value = FindHighestFileNumber(dbconn, txn);
			// The number is formatted and then concatenated into the statement text between two
			// fixed pieces.
			ExecuteNonQuery(dbconn, txn, Module.q<string>(1911895952) + value.ToString(Module.v<string>(-704690331)) + Module.w<string>(-816562355));
		}
		if (num < 3)
		{
			ExecuteNonQuery(dbconn, txn, Module.ad<string>(324566843));
			ExecuteNonQuery(dbconn, txn, Module.w<string>(-2022094311));
		}
		if (num < 4)
		{
			ExecuteNonQuery(dbconn, txn, Module.t<string>(-1841326478));
		}
		if (num < 5)
		{
			ExecuteNonQuery(dbconn, txn, Module.z<string>(198901361));
			ExecuteNonQuery(dbconn, txn, Module.u<string>(-1635163453));
			ExecuteNonQuery(dbconn, txn, Module.q<string>(-467725005));
			ExecuteNonQuery(dbconn, txn, Module.ab<string>(-296076878));
		}
		if (num < 6)
		{
			ExecuteNonQuery(dbconn, txn, Module.r<string>(776828983));
			ExecuteNonQuery(dbconn, txn, Module.r<string>(-1548507772));
			ExecuteNonQuery(dbconn, txn, Module.v<string>(-48957876));
			ExecuteNonQuery(dbconn, txn, Module.t<string>(-1567028806));
		}
		if (num < 7)
		{
			ExecuteNonQuery(dbconn, txn, Module.z<string>(-164525719));
			// Runs between this block's statements on the same connection and transaction, so it
			// commits or rolls back together with them.
			FileStore.InsertRepoRoot(dbInterface, dbconn, txn);
			ExecuteNonQuery(dbconn, txn, Module.ae<string>(92468025));
			ExecuteNonQuery(dbconn, txn, Module.ad<string>(-793548603));
			ExecuteNonQuery(dbconn, txn, Module.w<string>(-765623387));
			ExecuteNonQuery(dbconn, txn, Module.r<string>(-1441760533));
			ExecuteNonQuery(dbconn, txn, Module.w<string>(-333253268));
			ExecuteNonQuery(dbconn, txn, Module.z<string>(-2072759811));
		}
		if (num < 8)
		{
			ExecuteNonQuery(dbconn, txn, Module.aa<string>(895837713));
			ExecuteNonQuery(dbconn, txn, Module.aa<string>(1017641284));
			ExecuteNonQuery(dbconn, txn, Module.ac<string>(-137086359));
			ExecuteNonQuery(dbconn, txn, Module.v<string>(1958748657));
			ExecuteNonQuery(dbconn, txn, Module.z<string>(-364934087));
			ExecuteNonQuery(dbconn, txn, Module.u<string>(-1239970200));
			ExecuteNonQuery(dbconn, txn, Module.w<string>(245300131));
			ExecuteNonQuery(dbconn, txn, Module.z<string>(-184661136));
			ExecuteNonQuery(dbconn, txn, Module.q<string>(-1869206950));
		}
		if (num < 8)
		{
			ExecuteNonQuery(dbconn, txn, Module.w<string>(1135911354));
		}
	}

	/// <summary>
	/// Opens a read-write connection to the database file and hands it, with a fresh transaction,
	/// to action. It commits only if action returns normally; otherwise it rolls back and lets the
	/// exception propagate. The connection is closed in every case.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void RunInTransaction(Action<DBConn, DBTxn> action)
	{
		string path = Path.Combine(dbDirectory, Module.ae<string>(416223451));
		using DBConn dBConn = dbInterface.MakeDBConn(path, DBOpenMode.ReadWrite);
		dBConn.Open();
		try
		{
			using DBTxn dBTxn = dBConn.BeginTransaction();
			bool succeeded = false;
			try
			{
				action(dBConn, dBTxn);
				// Set only after action returns, so any exception leaves it false and takes the
				// rollback path.
				succeeded = true;
			}
			finally
			{
				if (succeeded)
				{
					dBTxn.Commit();
				}
				else
				{
					dBTxn.Rollback();
				}
			}
		}
		finally
		{
			dBConn.Close();
		}
	}

	/// <summary>
	/// Matches the Action&lt;DBConn, DBTxn&gt; shape that RunInTransaction expects.
	/// </summary>
	private void Upgrade(DBConn dbconn, DBTxn txn)
	{
		UpgradeSchema(dbconn, txn);
	}
}

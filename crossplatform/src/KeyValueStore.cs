/*
 * Keeps a string-to-string mapping in the Mlinks table, one row per MountPoint, and stamps each
 * write with a row version taken from an in-memory counter that the constructor seeds. Each method
 * runs its statements on the connection and transaction the caller passes in, so the caller
 * controls commit and rollback. CreateSchema must have run against the database before the other
 * methods can find the table. SetValue writes a pair, FindByKey reads one row back in full, and
 * FindAll lists every key with its version.
 */
using syrinex.orm.dbinterface;
using System.Collections.Generic;
using System.Text;
using syrinex.vfs;
using System.Runtime.CompilerServices;
using System.Data.Common;

class KeyValueStore
{
    DBInterface _dbInterface;
    /// <summary>
    /// Next version to hand out. It is shared by all SetValue calls on this instance and changes
    /// only through TakeNextRowVersion.
    /// </summary>
    long _nextRowVersion;
    public KeyValueStore(DBInterface dbInterface, long nextRowIdentity)
    {
        _dbInterface = dbInterface;
        _nextRowVersion = nextRowIdentity;
    }
    long TakeNextRowVersion()
    {
        // Interlocked.Increment returns the new value, so subtracting one gives the value before
        // the step. Seeded with 10, the first call returns 10 and leaves 11. The increment is
        // atomic, so concurrent callers each get a distinct number.
        return System.Threading.Interlocked.Increment(ref _nextRowVersion) - 1;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
public void CreateSchema(syrinex.orm.dbinterface.DBConn conn, DBTxn txn)
    {
        const string createTableSql =
@"CREATE TABLE IF NOT EXISTS ""Mlinks"" (
  ""MountPoint"" TEXT NOT NULL UNIQUE,
  ""Array_Handle"" TEXT NOT NULL,
  ""RowVersion"" INTEGER NOT NULL,
  PRIMARY KEY(""MountPoint"")
)";
        using (var cmd = _dbInterface.MakeDBCmd(createTableSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
public void SetValue(DBConn conn, DBTxn txn, string key, string value)
    {
        bool isUpdated = false;
        // One version is drawn per call, before either statement, so the update and the fallback
        // insert write the same number. A call uses up a version whichever branch runs.
        long version = TakeNextRowVersion();
        const string updateSql =
        @"UPDATE ""Mlinks"" SET ""Array_Handle""=@Array_Handle, ""RowVersion""=@RowVersion WHERE (""MountPoint""=@MountPoint)";
        using (var cmd = _dbInterface.MakeDBCmd(updateSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam("MountPoint", key);
            cmd.AddStringParam("Array_Handle", value);
            cmd.AddLongParam("RowVersion", version);
            // A nonzero affected-row count means the key already existed. Zero sends control to
            // the insert below, which gives an update-or-insert.
            isUpdated = cmd.ExecuteNonQuery() != 0;
        }
        if (!isUpdated)
        {
            const string insertSql =
        @"INSERT INTO ""Mlinks"" (""MountPoint"",""Array_Handle"",""RowVersion"") VALUES (@MountPoint,@Array_Handle,@RowVersion)";
            using (var cmd = _dbInterface.MakeDBCmd(insertSql))
            {
                cmd.SetConnection(conn);
                cmd.SetTransaction(txn);
                cmd.AddStringParam("MountPoint", key);
                cmd.AddStringParam("Array_Handle", value);
                cmd.AddLongParam("RowVersion", version);
                cmd.ExecuteNonQuery();
            }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
internal ExportRecord FindByKey(DBConn conn, DBTxn txn, string key)
    {
        // The record starts empty and is filled only when a row is read, so the Name check below
        // is how a miss is detected.
        var record = new ExportRecord();
        const string selectSql = @"SELECT ""MountPoint"", ""Array_Handle"", ""RowVersion"" FROM ""Mlinks"" WHERE ""MountPoint""=@MountPoint";
        using (var cmd = _dbInterface.MakeDBCmd(selectSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam("MountPoint", key);
            using (var rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    // Ordinals follow the SELECT list: the key goes into Name, the stored value
                    // into Value and the row version into Amount.
                    record.Name = rdr.GetString(0);
                    record.Value = rdr.GetString(1);
                    record.Amount = rdr.GetInt64(2);
                }
            }
        }
        // A stored empty key is reported as null, the same as a missing one.
        if (!string.IsNullOrEmpty(record.Name))
        {
            return record;
        }
        return null;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
internal List<ExportRecord> FindAll(DBConn conn, DBTxn txn)
    {
        var records = new List<ExportRecord>();
        // Only the key and the version are selected, so each record's Value stays unset. An empty
        // table yields an empty list, not null.
        const string selectAllSql = @"SELECT ""MountPoint"", ""RowVersion"" FROM ""Mlinks""";
        using (var cmd = _dbInterface.MakeDBCmd(selectAllSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new ExportRecord();
                    e.Name = rdr.GetString(0);
                    e.Amount = rdr.GetInt64(1);
                    records.Add(e);
                }
            }
        }
        return records;
    }
}

using System.Threading;
using syrinex.filesystem;
using syrinex.orm.dbinterface;

/// <summary>
/// The two-way mapping between base names and local identifiers (DBPathIdFactoryExternal), one row per pair, in the
/// settings database. Row ids come from an in-memory counter seeded at construction.
/// </summary>
internal class StringRegistry
{
    internal const string CreateTableStatement = "CREATE TABLE IF NOT EXISTS " + SYRINEXPath.baseNameAndLocalIdentifierStmtName +
        " (id INTEGER NOT NULL PRIMARY KEY, basename TEXT NOT NULL, localid TEXT NOT NULL)";
    private const string Table = SYRINEXPath.baseNameAndLocalIdentifierStmtName;

    private DBInterface _db;
    private long _nextId;

    public StringRegistry(DBInterface db, long firstId)
    {
        _db = db;
        _nextId = firstId;
    }

    public void CreateTables(DBConn conn, DBTxn txn)
    {
        Execute(conn, txn, CreateTableStatement, null, null);
    }

    /// <summary>Maps localIdentifier onto baseName: the row of that local identifier gets the base name.</summary>
    public void UpsertPair(DBConn conn, DBTxn txn, string localIdentifier, string baseName)
    {
        if (Execute(conn, txn, "UPDATE " + Table + " SET basename = @basename WHERE localid = @localid", baseName, localIdentifier) == 0)
        {
            Insert(conn, txn, baseName, localIdentifier);
        }
    }

    /// <summary>Maps baseName onto localIdentifier: the row of that base name gets the local identifier.</summary>
    public void UpsertReversePair(DBConn conn, DBTxn txn, string baseName, string localIdentifier)
    {
        if (Execute(conn, txn, "UPDATE " + Table + " SET localid = @localid WHERE basename = @basename", baseName, localIdentifier) == 0)
        {
            Insert(conn, txn, baseName, localIdentifier);
        }
    }

    /// <summary>The local identifier of a base name, or null.</summary>
    public string FindByKey(DBConn conn, DBTxn txn, string baseName)
    {
        return Find(conn, txn, "SELECT localid FROM " + Table + " WHERE basename = @value", baseName);
    }

    /// <summary>The base name of a local identifier, or null.</summary>
    public string FindByAlternateKey(DBConn conn, DBTxn txn, string localIdentifier)
    {
        return Find(conn, txn, "SELECT basename FROM " + Table + " WHERE localid = @value", localIdentifier);
    }

    private void Insert(DBConn conn, DBTxn txn, string baseName, string localIdentifier)
    {
        using (DBCmd cmd = _db.MakeDBCmd("INSERT INTO " + Table + " (id, basename, localid) VALUES (@id, @basename, @localid)"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", Interlocked.Increment(ref _nextId) - 1);
            cmd.AddStringParam("basename", baseName);
            cmd.AddStringParam("localid", localIdentifier);
            cmd.ExecuteNonQuery();
        }
    }

    private int Execute(DBConn conn, DBTxn txn, string sql, string baseName, string localIdentifier)
    {
        using (DBCmd cmd = _db.MakeDBCmd(sql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            if (baseName != null)
            {
                cmd.AddStringParam("basename", baseName);
                cmd.AddStringParam("localid", localIdentifier);
            }
            return cmd.ExecuteNonQuery();
        }
    }

    private string Find(DBConn conn, DBTxn txn, string sql, string value)
    {
        using (DBCmd cmd = _db.MakeDBCmd(sql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam("value", value);
            object result = cmd.ExecuteScalar();
            return result == null || result == System.DBNull.Value ? null : (string)result;
        }
    }
}

using syrinex.orm.dbinterface;

/// <summary>
/// The chunk links of the index database. A new database gets the table empty (DeleteAll); a database from before
/// version 21 gets it added by the upgrade (ExpandChunks). Row ids come from an in-memory counter seeded at
/// construction.
/// </summary>
internal class LinkStore
{
    private const string CreateTableStatement = "CREATE TABLE IF NOT EXISTS chunk_links (id INTEGER NOT NULL PRIMARY KEY, owner INTEGER NOT NULL, chunk TEXT NOT NULL)";
    private DBInterface _db;
    private long _nextId;

    public LinkStore(DBInterface db, long firstId)
    {
        _db = db;
        _nextId = firstId;
    }

    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        Execute(conn, txn, CreateTableStatement);
        Execute(conn, txn, "DELETE FROM chunk_links");
    }

    public void ExpandChunks(DBConn conn, DBTxn txn)
    {
        Execute(conn, txn, CreateTableStatement);
    }

    private void Execute(DBConn conn, DBTxn txn, string sql)
    {
        using (DBCmd cmd = _db.MakeDBCmd(sql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }
}

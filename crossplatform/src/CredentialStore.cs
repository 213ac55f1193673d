using System.Collections.Generic;
using syrinex.orm.dbinterface;

/// <summary>
/// The ids of the stored items whose heads are loaded (HistoryLoader), each with a flag that says whether it still
/// counts: Add sets the flag for an id, Discard changes it for an id already stored.
/// </summary>
internal class CredentialStore
{
    private DBInterface _db;

    public CredentialStore(DBInterface db)
    {
        _db = db;
    }

    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        Execute(conn, txn, "CREATE TABLE IF NOT EXISTS head_items (id INTEGER NOT NULL PRIMARY KEY, active INTEGER NOT NULL)", 0, false);
        Execute(conn, txn, "DELETE FROM head_items", 0, false);
    }

    public void Add(DBConn conn, DBTxn txn, long id, bool active)
    {
        Execute(conn, txn, "INSERT OR REPLACE INTO head_items (id, active) VALUES (@id, @active)", id, active);
    }

    public void Discard(DBConn conn, DBTxn txn, long id, bool active)
    {
        Execute(conn, txn, "UPDATE head_items SET active = @active WHERE id = @id", id, active);
    }

    /// <summary>The ids whose flag is set, in ascending order.</summary>
    public long[] GetAllIds(DBConn conn, DBTxn txn)
    {
        var ids = new List<long>();
        using (DBCmd cmd = _db.MakeDBCmd("SELECT id FROM head_items WHERE active = 1 ORDER BY id"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt64(0));
                }
            }
        }
        return ids.ToArray();
    }

    private void Execute(DBConn conn, DBTxn txn, string sql, long id, bool active)
    {
        using (DBCmd cmd = _db.MakeDBCmd(sql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", id);
            cmd.AddLongParam("active", active ? 1 : 0);
            cmd.ExecuteNonQuery();
        }
    }
}

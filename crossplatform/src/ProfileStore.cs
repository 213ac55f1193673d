using System.Collections.Generic;
using syrinex.orm.dbinterface;

/// <summary>
/// The device profiles of the account (the device and status pages match them by Title), one PageSettings per row.
/// </summary>
internal class ProfileStore
{
    private DBInterface _db;

    public ProfileStore(DBInterface db)
    {
        _db = db;
    }

    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        Execute(conn, txn, "CREATE TABLE IF NOT EXISTS profiles (title TEXT NOT NULL, path TEXT, subtitle TEXT, description TEXT, " +
            "size INTEGER NOT NULL, published INTEGER NOT NULL, language TEXT, page_number INTEGER NOT NULL, sort_order INTEGER NOT NULL)");
        Execute(conn, txn, "DELETE FROM profiles");
    }

    public List<PageSettings> GetAll(DBConn conn, DBTxn txn)
    {
        return Query(conn, txn, "SELECT title, path, subtitle, description, size, published, language, page_number, sort_order FROM profiles ORDER BY sort_order", null);
    }

    /// <summary>The profile of the device whose Title is given, or null.</summary>
    public PageSettings FindByTitle(DBConn conn, DBTxn txn, string title)
    {
        List<PageSettings> found = Query(conn, txn, "SELECT title, path, subtitle, description, size, published, language, page_number, sort_order FROM profiles WHERE title = @title", title);
        return found.Count == 0 ? null : found[0];
    }

    /// <summary>Sets whether the device whose Title is given is enabled (paired).</summary>
    public void SetPublished(DBConn conn, DBTxn txn, string title, bool published)
    {
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE profiles SET published = @published WHERE title = @title"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("@published", published ? 1 : 0);
            cmd.AddStringParam("@title", title);
            cmd.ExecuteNonQuery();
        }
    }

    private List<PageSettings> Query(DBConn conn, DBTxn txn, string sql, string title)
    {
        var result = new List<PageSettings>();
        using (DBCmd cmd = _db.MakeDBCmd(sql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            if (title != null)
            {
                cmd.AddStringParam("@title", title);
            }
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new PageSettings
                    {
                        Title = reader.GetString(0),
                        Path = reader.IsDBNull(1) ? null : reader.GetString(1),
                        Subtitle = reader.IsDBNull(2) ? null : reader.GetString(2),
                        Description = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Size = reader.GetInt64(4),
                        IsPublished = reader.GetInt64(5) == 1,
                        Language = reader.IsDBNull(6) ? null : reader.GetString(6),
                        PageNumber = reader.GetInt32(7),
                        SortOrder = reader.GetInt32(8)
                    });
                }
            }
        }
        return result;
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

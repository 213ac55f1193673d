/*
 * Stores and queries rows of the edentries table. Each row links a parent node (ednodeid) to a
 * child node (childnodeid) under a name, with a kind and two day-count columns. Every method takes
 * the caller's open connection and transaction and builds its command through the shared
 * DBInterface. Each command is disposed before the method returns, so the caller can group several
 * calls in one transaction. Purge must run on a fresh database before any other method, because it
 * is the only code here that creates the table. FileNode carries rows in and out, and EmptyRecord
 * carries the results of ListPaths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;
using syrinex.vfs;

internal class NodeRepository
{
    /// <summary>
    /// Command factory shared by every method; the repository keeps no other state, so one instance
    /// can work with any connection passed in.
    /// </summary>
    private DBInterface _db;
    public NodeRepository(DBInterface db) { this._db = db; }
    /// <summary>
    /// Runs PurgeCommand, which creates edentries only if it does not exist yet, so repeated calls
    /// keep the existing rows.
    /// </summary>
    public void Purge(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = _db.MakeDBCmd(PurgeCommand)) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertNode(DBConn conn, DBTxn txn, FileNode node)
    {
        // Six values are added in the same order as the six ? placeholders, while the names given
        // to the Add calls differ from the column names, so keep the calls in placeholder order
        // when editing this statement.
        using (DBCmd cmd = _db.MakeDBCmd("INSERT INTO edentries (ednodeid, name, childnodeid, createdays, modifiedays, kind) VALUES (?, ?, ?, ?, ?, ?)")) {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", node.ParentId);
            cmd.AddStringParam("name", node.Name);
            // GetNode and ListByChild read childnodeid back into ModifiedAt and modifiedays into
            // Revision, so this mapping has to change together with those readers.
            cmd.AddLongParam("childid", node.ModifiedAt);
            cmd.AddLongParam("createdays", node.Id);
            cmd.AddLongParam("mdays", node.Revision);
            cmd.AddLongParam("kind", (int)node.Kind);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public long FindNodeId(DBConn conn, DBTxn txn, string name, long parentId)
    {
        // Returned unchanged when no entry has this parent and name, so callers must test for -2
        // rather than for zero.
        long result = -2;
        using (DBCmd cmd = _db.MakeDBCmd("SELECT id FROM edentries WHERE ednodeid = ? AND name = ?"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", parentId);
            cmd.AddStringParam("name", name);
            var value = cmd.ExecuteScalar();
            if (value != null)
            {
                result = Convert.ToInt64(value);
            }
        }
        return result;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FileNode GetNode(DBConn conn, DBTxn txn, long id)
    {
        // Columns are read by ordinal below, so their order in this SELECT must match the indexes
        // 0 to 4.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT name, ednodeid, childnodeid, modifiedays, kind FROM edentries WHERE id = ?"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", id);
            using (var reader = cmd.ExecuteReader())
            {
                // Only the first matching row is used; with no row the method falls through and
                // returns null.
                if (reader.Read())
                {
                    return new FileNode
                    {
                        Id = id,
                        Name = reader.GetString(0),
                        ParentId = reader.GetInt64(1),
                        ModifiedAt = reader.GetInt64(2),
                        Revision = reader.GetInt32(3),
                        Kind = (VfsKind)reader.GetInt32(4)
                    };
                }
            }
        }
        return null;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountChildren(DBConn conn, DBTxn txn, long parentId)
    {
        // Stays 0 if the scalar comes back null.
        int count = 0;
        using (DBCmd cmd = _db.MakeDBCmd("SELECT COUNT(*) FROM edentries WHERE ednodeid = ?"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", parentId);
            var value = cmd.ExecuteScalar();
            if (value != null)
            {
                count = Convert.ToInt32(value);
            }
            return count;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateNode(DBConn conn, DBTxn txn, long childId, FileNode node)
    {
        // Unlike InsertNode, childnodeid comes from the childId argument rather than from the
        // node, and createdays is never changed; the row is picked by node.Id, which is bound last
        // to match the final placeholder.
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edentries SET childnodeid = ?, ednodeid = ?, name = ?, modifiedays = ?, kind = ? WHERE id = ?"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("childid", childId);
            cmd.AddLongParam("pid", node.ParentId);
            cmd.AddStringParam("name", node.Name);
            cmd.AddLongParam("mdays", node.ModifiedAt);
            cmd.AddLongParam("kind", (int)node.Kind);
            cmd.AddLongParam("mid", node.Id);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteNode(DBConn conn, DBTxn txn, long id)
    {
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edentries WHERE id = ?"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("mid", id);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EmptyRecord[] ListPaths(DBConn conn, DBTxn txn, long parentId, string[] basePath)
    {
        List<EmptyRecord> result = new List<EmptyRecord>();
        // Only entries with kind above zero are listed, so entries of kind zero or below never
        // appear in the paths.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT name, childnodeid FROM edentries WHERE ednodeid = ? AND kind > 0"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", parentId);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var name = reader.GetString(0);
                    var childId = reader.GetInt64(1);
                    // Each result gets its own copy of basePath with the entry name appended, so
                    // basePath itself is not changed; basePath {"a","b"} with name "c" gives
                    // {"a","b","c"}, and an empty basePath gives a one-element path.
                    var path = new string[basePath.Length + 1];
                    basePath.CopyTo(path, 0);
                    path[path.Length - 1] = name;
                    // Id holds the child node id, which a caller can pass back as parentId to list
                    // the next level down.
                    result.Add(new EmptyRecord { Tags = path, Id = childId });
                }
            }
            return result.ToArray();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public long GetMaxNodeId(DBConn conn, DBTxn txn)
    {
        // IFNULL turns the NULL that MAX yields on an empty table into 0, so the result is 0
        // rather than a failed conversion of a null value.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT IFNULL(MAX(childnodeid), 0) FROM edentries")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); return Convert.ToInt64(cmd.ExecuteScalar()); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveNode(DBConn conn, DBTxn txn, long id, long modified)
    {
        // Changes only modifiedays of the entry with this id; name, parent and child stay as they
        // are.
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edentries SET modifiedays = ? WHERE id = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("mdays", modified); cmd.AddLongParam("id", id); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileNode> ListByChild(DBConn conn, DBTxn txn, long childId)
    {
        List<FileNode> result = new List<FileNode>();
        // Returns every entry of kind above zero that points at the given child, so a node reached
        // under several names or parents yields several FileNodes.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT id, ednodeid, name, childnodeid, modifiedays, kind FROM edentries WHERE childnodeid = ? AND kind > 0"))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("childid", childId);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var node = new FileNode()
                    {
                        Id = reader.GetInt64(0),
                        ParentId = reader.GetInt64(1),
                        Name = reader.GetString(2),
                        ModifiedAt = reader.GetInt64(3),
                        Revision = reader.GetInt32(4),
                        Kind = (VfsKind)reader.GetInt32(5)
                    };
                    result.Add(node);
                }
            }
            // An empty list, not null, comes back when nothing matches.
            return result;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<long> ListAllIds(DBConn conn, DBTxn txn)
    {
        // There is no DISTINCT, so a child id appears once for each hard entry that points at it.
        List<long> result = new List<long>();
        // The kind filter is built from the enum's integer value at run time, so it follows any
        // change to LinkKind.Hard.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT childnodeid FROM edentries WHERE kind = " + (int)LinkKind.Hard))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = reader.GetInt64(0);
                    result.Add(id);
                }
            }
        }

        return result;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<long> ListOrphanIds(DBConn conn, DBTxn txn)
    {
        // Also without DISTINCT, so a child id repeats once per soft entry.
        List<long> result = new List<long>();
        // The same pattern as ListAllIds, but for LinkKind.Soft entries.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT childnodeid FROM edentries WHERE kind = " + (int)LinkKind.Soft))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    long id = reader.GetInt64(0);
                    result.Add(id);
                }
            }
        }

        return result;
    }
    /// <summary>
    /// Schema that Purge creates: id is the row key used by GetNode, UpdateNode, DeleteNode and
    /// MoveNode, while ednodeid and childnodeid are declared as references to ednodes.
    /// </summary>
    internal static readonly string PurgeCommand = "CREATE TABLE IF NOT EXISTS edentries(id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT DEFAULT 0, name TEXT NOT NULL, ednodeid INTEGER NOT NULL, childnodeid INTEGER NOT NULL, createdays INTEGER NOT NULL, modifiedays INTEGER NOT NULL, kind INTEGER NOT NULL, FOREIGN KEY(ednodeid) REFERENCES ednodes(id), FOREIGN KEY(childnodeid) REFERENCES ednodes(id))";
}

/*
 * Stores the nodes of a tree in the afsvfs table, with each row pointing at its parent through the
 * pid column. Every method builds one command, binds it to the caller's connection and transaction
 * and runs it, so several calls, such as deleting children and then the node, can share one
 * transaction. Ids are never generated here: InsertNode writes the caller's id, and GetMaxId
 * reports the largest one present. All readers that return FileEntry objects apply the same
 * column-to-property mapping, which InsertNode and UpdateNode use in reverse. ListDirectoryEntries
 * instead joins a directory row to its children and returns flattened records.
 */
using syrinex.orm.dbinterface;
using System;
using System.Collections.Generic;
using System.Text;
using syrinex.vfs;
using System.Runtime.CompilerServices;
using System.Data.Common;

class VfsNodeStore
{
    /// <summary>
    /// Every column is NOT NULL and id is the primary key. Because InsertNode always writes id
    /// explicitly, reusing an id makes the insert fail.
    /// </summary>
    internal static readonly string CreateSchemaSql = @"CREATE TABLE IF NOT EXISTS ""afsvfs"" (
  ""id"" INTEGER NOT NULL,
  ""rowver"" INTEGER NOT NULL,
  ""name"" TEXT NOT NULL,
  ""pid"" INTEGER NOT NULL,
  ""atype"" INTEGER NOT NULL,
  ""handle"" TEXT NOT NULL,
  ""fsize"" INTEGER NOT NULL,
  ""kind"" INTEGER NOT NULL,
  PRIMARY KEY(""id"")
)";
    DBInterface _dbInterface;
    public VfsNodeStore(DBInterface dbInterface)
    {
        _dbInterface = dbInterface;
    }
    public void CreateSchema(DBConn conn, DBTxn txn)
    {
        using (var cmd = _dbInterface.MakeDBCmd(CreateSchemaSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertNode(DBConn conn, DBTxn txn, FileEntry entry)
    {
        // The mapping used throughout this class: pid comes from ModifiedAt, atype from Revision,
        // handle from Code, fsize from Position and kind from the numeric value of Kind.
        const string insertSql = @"INSERT INTO ""afsvfs"" (""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"") VALUES (@id,@rowver,@name,@pid,@atype,@handle,@fsize,@kind)";
        using (var cmd = _dbInterface.MakeDBCmd(insertSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", entry.Id);
            cmd.AddLongParam("rowver", entry.RowVersion);
            cmd.AddStringParam("name", entry.Name);
            cmd.AddLongParam("pid", entry.ModifiedAt);
            cmd.AddLongParam("atype", entry.Revision);
            cmd.AddStringParam("handle", entry.Code);
            cmd.AddLongParam("fsize", entry.Position);
            cmd.AddLongParam("kind", (int)entry.Kind);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FileEntry FindNodeById(DBConn conn, DBTxn txn, long nodeId)
    {
        // This column list starts with name, unlike the other readers, so the ordinals below are
        // shifted. Id is taken from the argument instead of from a column.
        const string selectSql = @"SELECT ""name"",""rowver"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs"" WHERE (""id""=@id)";
        using (var cmd = _dbInterface.MakeDBCmd(selectSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", nodeId);
            using (var rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    return new FileEntry
                    {
                        Id = nodeId,
                        Name = rdr.GetString(0),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(2),
                        Revision = rdr.GetInt32(3),
                        Code = rdr.GetString(4),
                        Position = rdr.GetInt64(5),
                        Kind = (VfsKind)rdr.GetInt32(6)
                    };
                }
            }
        }
        // Reached only when no row has this id.
        return null;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateNode(DBConn conn, DBTxn txn, long nodeId, FileEntry entry)
    {
        // The row is found by oldid and its id is rewritten as well. An entry whose Id differs
        // from nodeId renumbers the row, while its children keep the old value in pid. If no row
        // matches, nothing changes and no error is raised.
        const string updateSql = @"UPDATE ""afsvfs"" SET ""id""=@id,""rowver""=@rowver,""name""=@name,""pid""=@pid,""atype""=@atype,""handle""=@handle,""fsize""=@fsize,""kind""=@kind WHERE (""id""=@oldid)";
        using (var cmd = _dbInterface.MakeDBCmd(updateSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("oldid", nodeId);
            cmd.AddLongParam("id", entry.Id);
            cmd.AddLongParam("rowver", entry.RowVersion);
            cmd.AddStringParam("name", entry.Name);
            cmd.AddLongParam("pid", entry.ModifiedAt);
            cmd.AddLongParam("atype", entry.Revision);
            cmd.AddStringParam("handle", entry.Code);
            cmd.AddLongParam("fsize", entry.Position);
            cmd.AddLongParam("kind", (int)entry.Kind);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteNode(DBConn conn, DBTxn txn, long nodeId)
    {
        // Removes this row only. Rows whose pid names it stay in place unless DeleteChildNodes is
        // also called.
        const string deleteSql = @"DELETE FROM ""afsvfs"" WHERE (""id""=@id)";
        using (var cmd = _dbInterface.MakeDBCmd(deleteSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", nodeId);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteChildNodes(DBConn conn, DBTxn txn, long nodeId)
    {
        // Matches direct children only. Grandchildren keep a pid naming a deleted row unless each
        // level is removed in turn. The parent row itself is not touched.
        const string deleteChildrenSql = @"DELETE FROM ""afsvfs"" WHERE (""pid""=@pid)";
        using (var cmd = _dbInterface.MakeDBCmd(deleteChildrenSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", nodeId);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EntryRecord[] ListDirectoryEntries(DBConn conn, DBTxn txn, long nodeId, string[] parentPath)
    {
        var entries = new List<EntryRecord>();
        // f is the directory row fixed by @pid, and c ranges over its children, so each result row
        // pairs the directory with one child. Rows are sorted by child kind, then child name,
        // since f.id is the same on every row. A missing directory or one with no children yields
        // no rows.
        const string listSql = 
@"SELECT f.name, f.id, c.name, c.id, c.kind FROM afsvfs f, afsvfs c WHERE (f.id=c.pid) AND (f.id=@pid) ORDER BY f.id,c.kind,c.name";
        using (var cmd = _dbInterface.MakeDBCmd(listSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", nodeId);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    var dirName = rdr.GetString(0);
                    var dirId = rdr.GetInt64(1);
                    var objName = rdr.GetString(2);
                    var objId = rdr.GetInt64(3);
                    var objKind = rdr.GetInt32(4);
                    // A fresh path array is built for each row: parentPath ["a","b"] with
                    // directory name "c" gives ["a","b","c"]. parentPath must be non-null whenever
                    // there is at least one row.
                    var dirPath = new string[parentPath.Length + 1];
                    parentPath.CopyTo(dirPath, 0);
                    dirPath[dirPath.Length - 1] = dirName;
                    // Tags and Id describe the directory. Label, Timestamp and Version hold the
                    // child's name, id and kind.
                    var e = new EntryRecord();
                    e.Tags = dirPath;
                    e.Id = dirId;
                    e.Label = objName;
                    e.Timestamp = objId;
                    e.Version = objKind;
                    entries.Add(e);
                }
            }
            return entries.ToArray();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public long GetMaxId(DBConn conn, DBTxn txn)
    {
        // ifnull turns the NULL that max returns on an empty table into 0. With ids 3 and 7 the
        // result is 7.
        const string maxIdSql =
@"select ifnull(max(""id""), 0) from ""afsvfs""";
        using (var cmd = _dbInterface.MakeDBCmd(maxIdSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            return System.Convert.ToInt64(cmd.ExecuteScalar());
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
public void ReparentNode(DBConn conn, DBTxn txn, long nodeId, long newParentId)
    {
        // Changes the parent of this single node. Its own children still point at it and move
        // along with it.
        const string reparentSql = @"UPDATE ""afsvfs"" set ""pid""=@pid WHERE (""id""=@id)";
        using (var cmd = _dbInterface.MakeDBCmd(reparentSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("id", nodeId);
            cmd.AddLongParam("pid", newParentId);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateNodeLink(DBConn conn, DBTxn txn, long nodeId, long linkValue)
    {
        // The numeric argument is bound as a long into the TEXT name column.
        const string updateLinkSql = @"UPDATE ""afsvfs"" set ""name""=@name WHERE (""id""=@id)";
        using (var cmd = _dbInterface.MakeDBCmd(updateLinkSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("name", linkValue);
            cmd.AddLongParam("id", nodeId);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountChildNodes(DBConn conn, DBTxn txn, long parentId)
    {
        int count = 0;
        const string countSql =
@"SELECT COUNT(*) FROM afsvfs WHERE pid=@pid";
        using (var cmd = _dbInterface.MakeDBCmd(countSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", parentId);
            object result = cmd.ExecuteScalar();
            // COUNT(*) returns 0 when there are no children. The null check keeps count at 0 if
            // the scalar comes back null anyway.
            if (result != null)
            {
                count = System.Convert.ToInt32(result);
            }
            return count;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileEntry> FindChildNodes(DBConn conn, DBTxn txn, long parentId)
    {
        var nodes = new List<FileEntry>();
        // There is no ORDER BY, so children come back in whatever order the database returns them.
        const string selectChildrenSql =
@"SELECT ""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs"" WHERE (""pid""=@pid)";
        using (var cmd = _dbInterface.MakeDBCmd(selectChildrenSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", parentId);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new FileEntry
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.GetString(2),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(3),
                        Revision = rdr.GetInt32(4),
                        Code = rdr.GetString(5),
                        Position = rdr.GetInt64(6),
                        Kind = (VfsKind)rdr.GetInt32(7)
                    };
                    nodes.Add(e);
                }
            }
            return nodes;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveNode(DBConn conn, DBTxn txn, long newParentId, long oldParentId)
    {
        // Moves every direct child at once. With oldParentId 4 and newParentId 9, all rows with
        // pid 4 end up with pid 9. Note that the new parent is the first argument.
        const string moveSql = @"UPDATE ""afsvfs"" set ""pid""=@pid WHERE (""pid""=@oldpid)";
        using (var cmd = _dbInterface.MakeDBCmd(moveSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("pid", newParentId);
            cmd.AddLongParam("oldpid", oldParentId);
            cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileEntry> FindNodesByKindAndParent(DBConn conn, DBTxn txn, int kind, long parentId)
    {
        var nodes = new List<FileEntry>();
        // The kind argument is compared with the atype column, which InsertNode fills from
        // Revision, not with the kind column. An empty result is an empty list.
        const string selectByKindAndParentSql =
@"SELECT ""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs"" WHERE (""atype""=@atype) AND (""pid""=@pid)";
        using (var cmd = _dbInterface.MakeDBCmd(selectByKindAndParentSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("atype", kind);
            cmd.AddLongParam("pid", parentId);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new FileEntry
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.GetString(2),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(3),
                        Revision = rdr.GetInt32(4),
                        Code = rdr.GetString(5),
                        Position = rdr.GetInt64(6),
                        Kind = (VfsKind)rdr.GetInt32(7)
                    };
                    nodes.Add(e);
                }
            }
            return nodes;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileEntry> FindNodesByKind(DBConn conn, DBTxn txn, int kind)
    {
        var nodes = new List<FileEntry>();
        // Same filter on atype as above, without restricting the parent, so matches can come from
        // anywhere in the tree.
        const string selectByKindSql =
@"SELECT ""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs"" WHERE (""atype""=@atype)";
        using (var cmd = _dbInterface.MakeDBCmd(selectByKindSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("atype", kind);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new FileEntry
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.GetString(2),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(3),
                        Revision = rdr.GetInt32(4),
                        Code = rdr.GetString(5),
                        Position = rdr.GetInt64(6),
                        Kind = (VfsKind)rdr.GetInt32(7)
                    };
                    nodes.Add(e);
                }
            }
            return nodes;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int ExecuteRawCommand(DBConn conn, DBTxn txn)
    {
        var handleColumn = @"handle";
        var kindColumn = @"kind";
        // The SQL is built by concatenating fixed column names with literals, with no parameters.
        // It deletes rows that have an empty handle and a kind of 3, and returns how many rows
        // were removed.
        var deleteSql = @"DELETE FROM afsvfs WHERE (" + handleColumn + @"=''" + @") AND (" + kindColumn + @"=3)";
        using (var cmd = _dbInterface.MakeDBCmd(deleteSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            return cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileEntry> FindAllNodes(DBConn conn, DBTxn txn)
    {
        var handleColumn = @"handle";
        var kindColumn = @"kind";
        // Reading these rows first in the same transaction gives the caller the rows that
        // ExecuteRawCommand will then delete.
        var selectSql = @"SELECT ""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs"" WHERE (" + handleColumn + @"=@handle) AND (" + kindColumn + @"=3)";
        var nodes = new List<FileEntry>();
        using (var cmd = _dbInterface.MakeDBCmd(selectSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The same rows that ExecuteRawCommand removes: an empty handle.
            cmd.AddStringParam("handle", "");
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new FileEntry
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.GetString(2),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(3),
                        Revision = rdr.GetInt32(4),
                        Code = rdr.GetString(5),
                        Position = rdr.GetInt64(6),
                        Kind = (VfsKind)rdr.GetInt32(7)
                    };
                    nodes.Add(e);
                }
            }
            return nodes;
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<FileEntry> LoadEveryNode(DBConn conn, DBTxn txn)
    {
        // No filter: the whole table is loaded into memory, using the same mapping as the other
        // readers.
        const string selectEverySql = @"SELECT ""id"",""rowver"",""name"",""pid"",""atype"",""handle"",""fsize"",""kind"" FROM ""afsvfs""";
        var nodes = new List<FileEntry>();
        using (var cmd = _dbInterface.MakeDBCmd(selectEverySql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (var rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {

                    var e = new FileEntry
                    {
                        Id = rdr.GetInt64(0),
                        Name = rdr.GetString(2),
                        RowVersion = rdr.GetInt64(1),
                        ModifiedAt = rdr.GetInt64(3),
                        Revision = rdr.GetInt32(4),
                        Code = rdr.GetString(5),
                        Position = rdr.GetInt64(6),
                        Kind = (VfsKind)rdr.GetInt32(7)
                    };
                    nodes.Add(e);
                }
            }
            return nodes;
        }
    }
}

/*
 * Hands out node ids from an in-memory counter and stores and finds path-named nodes, running each
 * command on the connection and transaction the caller passes in. A path lookup matches a node by
 * a hash of the whole path together with each component. The query text for a lookup depends only
 * on the path length, so it is built once per length and cached in _queries. The array form of
 * EnsurePath walks a path prefix by prefix, inserting each missing node under the id found or
 * created for the prefix before it. LoadAncestors goes the other way, following parent ids upward
 * to rebuild the names. The counter is seeded by the constructor and is not read back from the
 * database here.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text;

class IdAllocator
{
    private syrinex.orm.dbinterface.DBInterface _dbInterface;
    /// <summary>
    /// The next id to hand out; _NewNodeId returns this value and then advances it.
    /// </summary>
    private long _lastNodeId;
    /// <summary>
    /// Cache of generated path queries, indexed by path length; it starts empty, grows on demand,
    /// and a slot stays null until its query is built.
    /// </summary>
    private string[] _queries = Array.Empty<string>();

    public IdAllocator(
        syrinex.orm.dbinterface.DBInterface dbInterface,
        long lastNodeId)
    {
        _dbInterface = dbInterface;
        _lastNodeId = lastNodeId;
    }

    private long _NewNodeId()
    {
        // Interlocked.Increment returns the incremented value, so subtracting 1 yields the value
        // before the increment: seeded with 100, the first call returns 100 and leaves 101. The
        // increment is atomic, so concurrent callers get distinct ids.
        return System.Threading.Interlocked.Increment(ref this._lastNodeId) - 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Reset(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        // Two parameterless commands run in this order inside the caller's transaction.
        using (var cmd = _dbInterface.MakeDBCmd(Module.aa<string>(-1551564251)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
        using (var cmd = _dbInterface.MakeDBCmd(Module.t<string>(722520838)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long InsertNode(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn,  ScheduledRecord node)
    {
        // The id is taken before the insert runs; if the insert throws, that id is not handed out
        // again.
        var nodeId = _NewNodeId();
        using (var cmd = _dbInterface.MakeDBCmd(Module.ae<string>(-1603334760)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // EnsurePath fills these fields as follows: Due with the parent id, Note with the
            // component name, Priority with the prefix hash and Attempts with 0.
            cmd.AddLongParam(Module.r<string>(1195622497), nodeId);
            cmd.AddLongParam(Module.u<string>(-1652327496), node.Due);
            cmd.AddStringParam(Module.w<string>(-1258778106), node.Note);
            cmd.AddLongParam(Module.v<string>(-89344171), node.Priority);
            cmd.AddLongParam(Module.w<string>(698269320), node.Attempts);
            cmd.ExecuteNonQuery();
            return nodeId;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string _MakeNodePathQuery(int len)
    {
        var queries = _queries;
        // Grows to (len + 1) * 2 slots so that index len fits with spare room; for example, len 3
        // on an empty array gives 8 slots. Existing cached entries are copied across.
        if (len >= queries.Length)
        {
            var grown = new string[(len + 1) * 2];
            Array.Copy(queries, grown, queries.Length);
            queries = grown;
            _queries = grown;
        }

        var fullQuery = queries[len];
        if (fullQuery != null)
        {
            return fullQuery;
        }

        var q = new StringBuilder();
        q.Append(Module.t<string>(401130748));
        var prev = Module.ae<string>(383738606);
        // Adds one fragment per level, counting i down from len - 2 to 0. Each fragment uses a
        // name derived from i and the previous level's name (prev), which chains the levels. For
        // len 3 the loop runs for i = 1 and then i = 0, leaving prev on the name for level 0.
        for (int i = len - 2; i >= 0; i--)
        {
            var cur = Module.t<string>(-361347341) + i.ToString(Module.aa<string>(-924027501));
            q.Append(Module.ab<string>(1179682817) + cur + Module.w<string>(1180321502) + cur + Module.ab<string>(-1235080414) + prev + Module.v<string>(-596102004));
            prev = cur;
        }

        // The last component uses index len - 1, and each earlier level i uses index i. These
        // indices match the per-position string parameters that _GetRowIdByPath binds.
        q.Append(Module.q<string>(2124783761) + (len - 1).ToString(Module.u<string>(1950766889)));
        for (int i = len - 2; i >= 0; i--)
        {
            var name = Module.q<string>(600669374) + i.ToString(Module.t<string>(-2094879724));
            q.Append(Module.ad<string>(534830107) + name + Module.ae<string>(441802812) + i);
        }

        q.Append(Module.q<string>(-926365537) + prev + Module.v<string>(-576777205));
        fullQuery = q.ToString();
        // Stored so that later lookups with the same path length reuse the text.
        queries[len] = fullQuery;
        return fullQuery;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private long _GetRowIdByPath(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId, string[] path)
    {
        // An empty path resolves to the start row itself, and no query runs.
        if (path.Length == 0)
        {
            return rowId;
        }

        // -2 is the not-found value that FindIdOrNull and EnsurePath test for.
        long ret = -2;
        // The hash of the full path is bound along with every component, so a matching row has to
        // agree on both.
        int hash = StringHash.ComputeHash(path);
        List<long> ids = new List<long>();
        string query = _MakeNodePathQuery(path.Length);
        using (var cmd = _dbInterface.MakeDBCmd(query))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.u<string>(1296026832), hash);
            for (int i = 0; i < path.Length; i++)
            {
                cmd.AddStringParam(Module.ac<string>(-708983792) + i, path[i]);
            }
            cmd.AddLongParam(Module.u<string>(-813867736), rowId);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt64(0));
                }
            }
        }

        if (ids.Count == 0)
        {
            return ret;
        }

        // More than one match throws instead of picking one of them.
        if (ids.Count > 1)
        {
            throw new Exception(Module.ac<string>(-1294440928));
        }

        ret = ids[0];
        return ret;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long? FindIdOrNull(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId, string[] path)
    {
        // Only negative start ids are accepted; zero or a positive id throws, with the id appended
        // to the message.
        if (rowId >= 0)
        {
            throw new System.ArgumentException(Module.r<string>(-1957906938) + rowId);
        }

        long ret = _GetRowIdByPath(conn, txn, rowId, path);
        // Converts the -2 not-found value into null.
        if (ret == -2)
        {
            return null;
        }

        return ret;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long EnsurePath(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId, string[] path)
    {
        if (rowId >= 0)
        {
            throw new System.ArgumentException(Module.ab<string>(120454856) + rowId);
        }

        // Tries the whole path first; if it already exists, nothing is inserted.
        long ret = _GetRowIdByPath(conn, txn, rowId, path);
        if (ret != -2)
        {
            return ret;
        }

        long prevParentId = rowId;
        // Looks up each prefix from the start row. For [a,b,c] with only [a] present: [a] is
        // found, [a,b] is inserted under the id of [a], and [a,b,c] is inserted under that new id.
        // Every prefix costs one lookup query, and a missing prefix also costs one insert.
        for (int i = 0; i < path.Length; i++)
        {
            string[] subpath = new string[i + 1];
            Array.Copy(path, subpath, i + 1);
            ret = _GetRowIdByPath(conn, txn, rowId, subpath);
            if (ret == -2)
            {
                var node = new ScheduledRecord
                {
                    Due = prevParentId,
                    Note = path[i],
                    Priority = StringHash.ComputeHash(subpath),
                    Attempts = 0,
                };
                ret = InsertNode(conn, txn, node);
            }
            // The found or new id becomes the parent of the next component; after the loop, ret is
            // the id of the last component.
            prevParentId = ret;
        }

        return ret;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public (long, string[]) LoadAncestors(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId)
    {
        // Names are collected from the start row upward, then reversed.
        List<string> pathList = new List<string>();
        long parentId = -2;
        using (var cmd = _dbInterface.MakeDBCmd(Module.ae<string>(1912168048)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.ab<string>(-2090470906), rowId);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                // If the start row is missing, parentId stays -2, the loop is skipped, and the
                // result is (-2, an empty array).
                if (reader.Read())
                {
                    pathList.Add(reader.GetString(0));
                    parentId = reader.GetInt64(1);
                }
            }
        }

        // A negative parent id ends the walk, and that value becomes the first element of the
        // result. Top-level nodes from EnsurePath have the negative start id as their parent.
        while (parentId >= 0)
        {
            using (var cmd2 = _dbInterface.MakeDBCmd(Module.ab<string>(1361165996)))
            {
                cmd2.SetConnection(conn);
                cmd2.SetTransaction(txn);
                cmd2.AddLongParam(Module.q<string>(-1776045842), parentId);

                using (DbDataReader reader = cmd2.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        pathList.Add(reader.GetString(0));
                        parentId = reader.GetInt64(1);
                    }
                    else
                    {
                        // A missing ancestor row also ends the walk, and -2 is returned.
                        parentId = -2;
                    }
                }
            }
        }

        // After the reverse, the top-most ancestor's name comes first and the start row's own name
        // comes last.
        pathList.Reverse();
        var path = pathList.ToArray();
        return (parentId, path);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long GetRequiredId(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId)
    {
        // Returns the first column of the first row; if there is no row, it throws with the id in
        // the message.
        using (var cmd = _dbInterface.MakeDBCmd(Module.v<string>(1249690730)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.w<string>(-1218382968), rowId);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    return reader.GetInt64(0);
                }
            }
        }

        throw new Exception(Module.ac<string>(1711386070) + rowId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long EnsurePath(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long parentId, int subIndex, string name)
    {
        // The hash of position and name serves both to find an existing row and as the value
        // stored on a new one.
        var iStep = StringHash.ComputeHash(subIndex, name);
        // Looks up a row by hash, parent and name, and returns the first column of the first
        // match.
        using (var cmd = _dbInterface.MakeDBCmd(Module.z<string>(-873103237)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.ab<string>(-242511502), iStep);
            cmd.AddLongParam(Module.ad<string>(1584417398), parentId);
            cmd.AddStringParam(Module.u<string>(-93522369), name);
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    return reader.GetInt64(0);
                }
            }
        }

        // Runs only when nothing matched. It takes a new id from the counter and inserts the row
        // with its parent, name, hash and 0.
        long rowId = _NewNodeId();
        using (var cmd = _dbInterface.MakeDBCmd(Module.t<string>(760224475)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.ac<string>(1533173267), rowId);
            cmd.AddLongParam(Module.ad<string>(1584417398), parentId);
            cmd.AddStringParam(Module.v<string>(1400021123), name);
            cmd.AddLongParam(Module.u<string>(-1699015783), iStep);
            cmd.AddLongParam(Module.ac<string>(1423120890), 0);
            cmd.ExecuteNonQuery();
            return rowId;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public long[] GetChildIds(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, long rowId)
    {
        // Collects the first column of every row; if there are no rows, it returns an empty array.
        List<long> childrenList = new List<long>();
        using (var cmd = _dbInterface.MakeDBCmd(Module.aa<string>(1257675625)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.r<string>(989615965), rowId);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var child = reader.GetInt64(0);
                    childrenList.Add(child);
                }
            }
        }

        return childrenList.ToArray();
    }
}

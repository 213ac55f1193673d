/*
 * Reads and writes named records, running each command on the connection and transaction the
 * caller passes in. A row maps to a NamedRecord with the name in column 0, a 32-bit version in
 * column 1 and a 64-bit weight in column 2. Single-row lookups return null when nothing matches.
 * EnsureValue inserts a name with its key only when the name is absent, and throws if the stored
 * key differs. Reset runs the single command held in truncateSql.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;

class RecordRepository
{
    private syrinex.orm.dbinterface.DBInterface _dbInterface;

    public RecordRepository(syrinex.orm.dbinterface.DBInterface dbInterface)
    {
        _dbInterface = dbInterface;
    }

    public void Reset(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        // Runs the shared static command text inside the caller's transaction.
        using (var cmd = _dbInterface.MakeDBCmd(truncateSql))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<NamedRecord> LoadAll(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        // Returns an empty list when the query yields no rows.
        var ret = new List<NamedRecord>();

        using (var cmd = _dbInterface.MakeDBCmd(Module.ae<string>(560866086)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var fileEntry = new NamedRecord();
                    // GetInt32 and GetInt64 require the columns to hold matching integer types, so
                    // the column order and types are fixed.
                    fileEntry.Name = reader.GetString(0);
                    fileEntry.Version = reader.GetInt32(1);
                    fileEntry.Weight = reader.GetInt64(2);

                    ret.Add(fileEntry);
                }
            }
        }

        return ret;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Save(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, string name, long root)
    {
        using (var cmd = _dbInterface.MakeDBCmd(Module.ac<string>(643902446)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // Binds root and name. The affected-row count from ExecuteNonQuery is ignored, so a
            // save that matches no row passes silently.
            cmd.AddLongParam(Module.aa<string>(1713332294), root);
            cmd.AddStringParam(Module.v<string>(968825789), name);

            cmd.ExecuteNonQuery();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NamedRecord FindByName(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, string name)
    {
        using (var cmd = _dbInterface.MakeDBCmd(Module.w<string>(-1940710641)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.u<string>(1876289921), name);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                // Only the first row is used; when there is none, the method falls through and
                // returns null.
                if (reader.Read())
                {
                    var fileEntry = new NamedRecord()
                    {
                        Name = reader.GetString(0),
                        Version = reader.GetInt32(1),
                        Weight = reader.GetInt64(2),
                    };

                    return fileEntry;
                }
            }
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal NamedRecord FindByKey(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, int keyInTable)
    {
        using (var cmd = _dbInterface.MakeDBCmd(Module.t<string>(-603544942)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            // The int key is widened and bound as a long parameter.
            cmd.AddLongParam(Module.q<string>(521815226), keyInTable);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    var fileEntry = new NamedRecord()
                    {
                        Name = reader.GetString(0),
                        Version = reader.GetInt32(1),
                        Weight = reader.GetInt64(2),
                    };

                    return fileEntry;
                }
            }
        }

        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void EnsureValue(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn, string name, int keyInTable)
    {
        using (var cmd = _dbInterface.MakeDBCmd(Module.ad<string>(1027196699)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.ad<string>(2141772421), name);

            using (DbDataReader reader = cmd.ExecuteReader())
            {
                // When the name exists, its stored key is compared with the requested one. Equal
                // keys return without writing; with stored key 4, a request for 4 returns and a
                // request for 5 throws, with the name and both keys in the message.
                if (reader.Read())
                {
                    var dbKeyInTable = reader.GetInt32(0);
                    if (dbKeyInTable != keyInTable)
                    {
                        throw new Exception(string.Format(
                            Module.z<string>(-1730370178),
                            name,
                            dbKeyInTable,
                            keyInTable));
                    }
                    return;
                }
            }
        }

        // Runs only when the name is absent. It inserts the name, the key and 0, reusing the same
        // name parameter as the lookup.
        using (var cmd = _dbInterface.MakeDBCmd(Module.ad<string>(-2054485575)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.ad<string>(2141772421), name);
            cmd.AddLongParam(Module.ad<string>(-1429688814), keyInTable);
            cmd.AddLongParam(Module.u<string>(105976410), 0);
            cmd.ExecuteNonQuery();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int CountRows(syrinex.orm.dbinterface.DBConn conn, syrinex.orm.dbinterface.DBTxn txn)
    {
        using (var cmd = _dbInterface.MakeDBCmd(Module.ac<string>(-241292967)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            int ret = 0;
            // A null scalar gives 0; otherwise Convert.ToInt32 converts the value and throws if it
            // lies outside the int range.
            var result = cmd.ExecuteScalar();
            if (result != null)
            {
                ret = Convert.ToInt32(result);
            }
            return ret;
        }
    }

    /// <summary>
    /// The text is read once when the class is initialized and is shared by all instances.
    /// </summary>
    internal static readonly string truncateSql = Module.ab<string>(-527641666);
}

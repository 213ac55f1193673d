using System.Collections.Generic;
using System.Data.Common;
using syrinex.orm.dbinterface;

/// <summary>
/// Stores entries keyed by id and kind. Each save raises a version number stored with the entry.
/// </summary>
internal class ShipmentStore
{
    private DBInterface m_dbInterface;
    public ShipmentStore(DBInterface dbInterface)
    {
        m_dbInterface = dbInterface;
    }

    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(ClearSql))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            cmd.ExecuteNonQuery();
        }
    }

    //This method stores an entry with the next version number, updating it or inserting it
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void IncrementVersion(DBConn conn, DBTxn txn, long id, int kind, ThemeMode target)
    {
        // The current version is read first and the entry is then written with version + 1. For
        // example, a stored 4 becomes 5.
        long version;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);
            cmd.AddLongParam("", kind);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                rdr.Read();
                version = rdr.GetInt64(0);
            }
        }

        bool rows = false;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //add parameters
            cmd.AddLongParam("", id);
            cmd.AddLongParam("", kind);
            cmd.AddLongParam("", (int)target);
            // The same version + 1 is bound in both the update and the insert, so either path
            // stores the raised number.
            cmd.AddLongParam("", version + 1L);

            //execute the query
            rows = cmd.ExecuteNonQuery() != 0;
        }

        //if nothing was updated, insert the entry
        if (!rows)
        {
            using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
            {
                //configure the db command object
                cmd.SetConnection(conn);
                cmd.SetTransaction(txn);

                //add parameters
                cmd.AddLongParam("", id);
                cmd.AddLongParam("", kind);
                cmd.AddLongParam("", (int)target);
                cmd.AddLongParam("", version + 1L);

                //execute the query
                cmd.ExecuteNonQuery();
            }
        }
    }

    //this method gets an entry via its id and kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public LinkedRecord FindShipment(DBConn conn, DBTxn txn, long id, int kind)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);
            cmd.AddLongParam("", kind);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    LinkedRecord record = new LinkedRecord();
                    record.Id = id;
                    record.Kind = kind;
                    // The target is stored as an int and cast back to ThemeMode. A stored number
                    // that has no named enum value still comes back as that number.
                    record.Target = (ThemeMode)rdr.GetInt32(0);
                    record.Offset = rdr.GetInt64(1);
                    return record;
                }
            }
        }
        return null;
    }

    //this method gets all entries for the given id
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<LinkedRecord> GetShipments(DBConn conn, DBTxn txn, long id)
    {
        // Returns an empty list when there are no entries, unlike the OrderStore lookups, which
        // return null.
        List<LinkedRecord> records = new List<LinkedRecord>();
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    LinkedRecord record = new LinkedRecord();
                    // In this query the id and kind come from the row at positions 0 and 1, and
                    // target and offset follow at 2 and 3.
                    record.Id = rdr.GetInt64(0);
                    record.Kind = rdr.GetInt32(1);
                    record.Target = (ThemeMode)rdr.GetInt32(2);
                    record.Offset = rdr.GetInt64(3);
                    records.Add(record);
                }
            }
        }
        return records;
    }

    internal static readonly string ClearSql = "";
}

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using syrinex.orm.dbinterface;

/// <summary>
/// Stores transfer records keyed by id and kind, on the caller's connection and transaction.
/// </summary>
internal class OrderStore
{
    private DBInterface m_dbInterface;
    public OrderStore(DBInterface dbInterface)
    {
        m_dbInterface = dbInterface;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DeleteAll(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            cmd.ExecuteNonQuery();
        }
    }

    //This method updates a record, or inserts it if it isn't there yet
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Save(DBConn conn, DBTxn txn, TransferRecord record)
    {
        // The update runs before the insert. Both commands bind the same seven values in the same
        // order, so a change to one parameter list has to be made in the other too.
        bool rows = false;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //add parameters
            cmd.AddLongParam("", record.Id);
            cmd.AddLongParam("", record.Kind);
            cmd.AddLongParam("", record.Size);
            cmd.AddLongParam("", record.Status);
            cmd.AddLongParam("", record.Checksum);
            cmd.AddStringParam("", record.Path);
            cmd.AddLongParam("", record.Retries);

            //execute the query
            rows = cmd.ExecuteNonQuery() != 0;
        }

        //if nothing was updated, insert the record
        if (!rows)
        {
            using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
            {
                //configure the db command object
                cmd.SetConnection(conn);
                cmd.SetTransaction(txn);

                //add parameters
                cmd.AddLongParam("", record.Id);
                cmd.AddLongParam("", record.Kind);
                cmd.AddLongParam("", record.Size);
                cmd.AddLongParam("", record.Status);
                cmd.AddLongParam("", record.Checksum);
                cmd.AddStringParam("", record.Path);
                cmd.AddLongParam("", record.Retries);

                //execute the query
                cmd.ExecuteNonQuery();
            }
        }
    }

    //this method gets a record via its id and kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public TransferRecord FindOrder(DBConn conn, DBTxn txn, long id, int kind)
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
                    TransferRecord record = new TransferRecord();
                    // Id and kind come from the arguments, not from the row, so the row's columns
                    // start with size.
                    record.Id = id;
                    record.Kind = kind;
                    // The column positions here differ from ReadRecord: status is at 1 and
                    // checksum at 2, while ReadRecord reads checksum at 3 and status at 5.
                    record.Size = rdr.GetInt64(0);
                    record.Status = rdr.GetInt32(1);
                    record.Checksum = rdr.GetInt64(2);
                    record.Path = rdr.GetString(3);
                    record.Retries = rdr.GetInt32(4);
                    return record;
                }
            }
        }
        return null;
    }

    //this method gets a single value of a record via its id and kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int? FindQuantity(DBConn conn, DBTxn txn, long id, int kind)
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
                    // Null means no row matched. Any other result is the value from the first
                    // column.
                    return rdr.GetInt32(0);
                }
            }
        }
        return null;
    }

    //this method deletes a record via its id and kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RemoveOrder(DBConn conn, DBTxn txn, long id, int kind)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);
            cmd.AddLongParam("", kind);

            //execute the query
            cmd.ExecuteNonQuery();
        }
    }

    //this method counts all records
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int CountOrders(DBConn conn, DBTxn txn)
    {
        int count = 0;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            object result = cmd.ExecuteScalar();
            // ExecuteScalar returns null when the query yields no row, and the count stays 0 in
            // that case.
            if (result != null)
            {
                count = Convert.ToInt32(result);
            }
            return count;
        }
    }

    //this method gets all records with the given ids
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<TransferRecord> GetOrdersByIds(DBConn conn, DBTxn txn, long[] ids)
    {
        // Ids are formatted with the invariant culture so no locale adds group separators: 1234567
        // stays "1234567" rather than "1,234,567" or "1.234.567".
        StringBuilder idList = new StringBuilder();
        for (int i = 0; i < ids.Length; i++)
        {
            idList.Append(i == 0 ? "" : "");
            idList.Append(ids[i].ToString(CultureInfo.InvariantCulture));
        }

        List<TransferRecord> records = new List<TransferRecord>();
        // The ids are written into the command text instead of being bound as parameters. As longs
        // they can only contain digits and a leading minus sign.
        using (DBCmd cmd = m_dbInterface.MakeDBCmd("" + idList.ToString() + ""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    records.Add(ReadRecord(rdr));
                }
            }
        }
        return records;
    }

    //this method gets all records for the given id, or null if there are none
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal List<TransferRecord> GetOrdersByCustomer(DBConn conn, DBTxn txn, long id)
    {
        List<TransferRecord> records = new List<TransferRecord>();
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
                    records.Add(ReadRecord(rdr));
                }
            }
        }
        // Returns null rather than an empty list when nothing matches, so callers have to check
        // for null here. GetOrdersByIds returns an empty list instead.
        if (records.Count == 0)
        {
            return null;
        }
        return records;
    }

    //this method gets all records of the given kind, or null if there are none
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal List<TransferRecord> GetOrdersByKind(DBConn conn, DBTxn txn, int kind)
    {
        List<TransferRecord> records = new List<TransferRecord>();
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", kind);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    records.Add(ReadRecord(rdr));
                }
            }
        }
        // Null means no record of this kind, in the same way as GetOrdersByCustomer.
        if (records.Count == 0)
        {
            return null;
        }
        return records;
    }

    //this method counts the records of the given kind
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public int CountForKey(DBConn conn, DBTxn txn, int kind)
    {
        int count = 0;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", kind);

            //execute the query
            object result = cmd.ExecuteScalar();
            // Null from ExecuteScalar leaves the count at 0.
            if (result != null)
            {
                count = Convert.ToInt32(result);
            }
            return count;
        }
    }

    //reads a full record from the current row
    private static TransferRecord ReadRecord(DbDataReader rdr)
    {
        // Expects the full column order id, kind, size, checksum, path, status, retries at
        // positions 0 to 6.
        TransferRecord record = new TransferRecord();
        record.Id = rdr.GetInt64(0);
        record.Kind = rdr.GetInt32(1);
        record.Size = rdr.GetInt64(2);
        record.Checksum = rdr.GetInt64(3);
        record.Path = rdr.GetString(4);
        record.Status = rdr.GetInt32(5);
        record.Retries = rdr.GetInt32(6);
        return record;
    }
}

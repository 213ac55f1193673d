using System.Collections.Generic;
using System.Data.Common;
using syrinex.orm.dbinterface;

/// <summary>
/// Keeps a plain list of long ids. Every call uses the caller's connection and transaction.
/// </summary>
internal class LedgerStore
{
    private DBInterface m_dbInterface;
    public LedgerStore(DBInterface dbInterface)
    {
        m_dbInterface = dbInterface;
    }

    public void ClearAll(DBConn conn, DBTxn txn)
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

    //This method inserts an id unless it is already there
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void InsertIfMissing(DBConn conn, DBTxn txn, long id)
    {
        // Checks first and then inserts. Because both steps run in one transaction, calling this
        // twice with the same id leaves a single entry.
        bool found = false;
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                if (rdr.Read())
                {
                    // The value read here is discarded, because only the presence of a row decides
                    // whether the id is found.
                    rdr.GetInt64(0);
                    found = true;
                }
            }
        }

        //if the id was not found, insert it
        if (!found)
        {
            using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
            {
                //configure the db command object
                cmd.SetConnection(conn);
                cmd.SetTransaction(txn);
                cmd.AddLongParam("", id);

                //execute the query
                cmd.ExecuteNonQuery();
            }
        }
    }

    //this method checks whether an id is stored
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Exists(DBConn conn, DBTxn txn, long id)
    {
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam("", id);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                // True as soon as one row comes back, no matter how many rows match.
                if (rdr.Read())
                {
                    rdr.GetInt64(0);
                    return true;
                }
            }
        }
        return false;
    }

    //this method gets all stored ids
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<long> GetAllIds(DBConn conn, DBTxn txn)
    {
        // Returns an empty list, never null, when nothing is stored. The ids come in the order the
        // reader returns them.
        List<long> ids = new List<long>();
        using (DBCmd cmd = m_dbInterface.MakeDBCmd(""))
        {
            //configure the db command object
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            //execute the query
            using (DbDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    long id = rdr.GetInt64(0);
                    ids.Add(id);
                }
            }
        }
        return ids;
    }

    internal static readonly string ClearSql = "";
}

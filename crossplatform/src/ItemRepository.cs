/*
 * Stores and reads LabelledRecord rows through a DBInterface. Each call runs one command on the
 * connection and transaction the caller passes in. Every method binds that connection and
 * transaction before it adds parameters or executes, and disposes the command and any reader when
 * it is done. Item ids come from an in-memory counter seeded by the constructor, not from the
 * database, so the caller decides where numbering starts.
 */
using syrinex.orm.dbinterface;

class ItemRepository
{
    DBInterface _db;

    /// <summary>
    /// Next id to hand out. Only NextId advances it, so every AddItem on this instance draws from
    /// the same sequence.
    /// </summary>
    long _nextId;

    public ItemRepository(DBInterface db, long nextId)
    {
        _db = db;
        this._nextId = nextId;
    }
    long NextId()
    {
        // Interlocked.Increment returns the new value, so subtracting one gives the value held
        // before the call. Seeded with 100, the first call returns 100 and leaves 101. The
        // increment is atomic, so concurrent callers never receive the same id.
        return System.Threading.Interlocked.Increment(ref _nextId) - 1;
    }
    public void ClearAll(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = _db.MakeDBCmd(ClearCommandText))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Internal so other code can reuse the same clear command. The value is resolved once, when
    /// the type's static fields are initialised.
    /// </summary>
    internal static readonly string ClearCommandText =
        Module.z<string>(-1469544616);

    public void AddItem(DBConn conn, DBTxn txn,
        LabelledRecord item)
    {
        // The id is drawn before the command runs, so if the insert throws, that number is still
        // used up and the next AddItem skips it.
        long id = NextId();
        using (DBCmd cmd = _db.MakeDBCmd(Module.ad<string>(351798218)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);

            cmd.AddLongParam(Module.ae<string>(1863426308), id);
            cmd.AddStringParam(Module.ab<string>(-1908104774),
                item.Caption);
            cmd.AddLongParam(Module.u<string>(1594056623),
                item.Amount);
            cmd.AddStringParam(Module.ac<string>(1317143921),
                item.Detail);
            cmd.ExecuteNonQuery();
        }
    }

    public void RenameItem(DBConn conn, DBTxn txn,
        string dminId, long id)
    {
        using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(-20713853)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.t<string>(-1703388900), dminId);
            cmd.AddLongParam(Module.w<string>(870323585), id);
            cmd.ExecuteNonQuery();
        }
    }

    public void SetItemDetail(DBConn conn, DBTxn txn,
        string dminId, string detail)
    {
        using (DBCmd cmd = _db.MakeDBCmd(Module.ad<string>(-762777504)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.aa<string>(1290898667), dminId);
            cmd.AddStringParam(Module.t<string>(-859899971), detail);
            cmd.ExecuteNonQuery();
        }
    }

    public LabelledRecord FindItem(DBConn conn, DBTxn txn,
        string dminId)
    {
        using (DBCmd cmd = _db.MakeDBCmd(Module.ab<string>(1052394768)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(Module.r<string>(1216956260), dminId);
            using (System.Data.Common.DbDataReader reader = cmd.ExecuteReader())
            {
                LabelledRecord item = null;
                // Only the first row is read. Columns 0, 1 and 2 map to Caption, Amount and
                // Detail, and the method returns null when the command yields no row.
                if (reader.Read())
                {
                    item = new LabelledRecord();
                    item.Caption = reader.GetString(0);
                    item.Amount = reader.GetInt64(1);
                    item.Detail = reader.GetString(2);
                }
                return item;
            }
        }
    }

    public LabelledRecord GetFirstItem(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(991364646)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (System.Data.Common.DbDataReader reader = cmd.ExecuteReader())
            {
                // Unlike FindItem, the record is created before reading, so an empty result
                // returns a record with default field values rather than null.
                LabelledRecord item = new LabelledRecord();
                if (reader.Read())
                {
                    item.Caption = reader.GetString(0);
                    item.Amount = reader.GetInt64(1);
                    item.Detail = reader.GetString(2);
                }
                return item;
            }
        }
    }

    public void ClearItems(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = _db.MakeDBCmd(Module.v<string>(-536816896)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.ExecuteNonQuery();
        }
    }
}

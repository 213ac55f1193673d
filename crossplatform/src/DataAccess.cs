/*
 * Persists poll data in four tables (question, question_option_association, question_option_value
 * and question_option_count) through four data-access classes that each hold a DBInterface used
 * only to build commands. Every method takes a caller-supplied connection and transaction,
 * attaches both to each command it creates, and disposes the command and any reader before
 * returning; nothing here commits or rolls back, so the caller decides the transaction's outcome.
 * Each class has one method that creates its table if absent, and that must have run before the
 * other methods of the class touch the table. Saves are an update keyed on the row's identifying
 * columns, followed by an insert only when the update changed no row, and reads copy columns into
 * record fields by their ordinal in the SELECT list.
 */
using System;
using System.Threading;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;


/// <summary>
/// Reads and writes rows of the question table, whose question_id is the only declared key, and
/// maps them to and from CompactRecord objects.
/// </summary>
internal class EntryDataAccess
{
    /// <summary>
    /// Command factory passed in at construction; the constructor stores whatever it is given
    /// without checking it.
    /// </summary>
    private DBInterface db;
    
    public EntryDataAccess(DBInterface db)
    {
        this.db = db;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RunMaintenanceCommand(DBConn dbconn, DBTxn dbtxn)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "CREATE TABLE IF NOT EXISTS question "+
                    "("+
                        "question_id    INTEGER PRIMARY KEY, "+
                        "poll_id        INTEGER, "+
                        "op_opid        INTEGER," +
                        "op_sig         BLOB"+
                    ")"
                ))
        {
            // The command is bound to the caller's connection and transaction before it runs, so
            // the statement takes part in that transaction rather than committing on its own.
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.ExecuteNonQuery();
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveEntry(DBConn dbconn, DBTxn dbtxn, CompactRecord obj)
    {
        bool updated=false;
        using (  DBCmd dbcmd =
        db.MakeDBCmd(
            
          "UPDATE OR IGNORE question"+
          " SET op_opid = ?, op_sig = ?, poll_id = ?"+
          " WHERE question_id = ?;"
          
        ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);

            // Parameters are added in the order their ? placeholders appear (the three SET
            // columns, then the WHERE key); keep the two in step when editing the SQL.
            dbcmd.AddLongParam(
                
                "op_opid"
                
                , obj.Kind);
            dbcmd.AddLongParam(
                
                "op_sig"
                
                , obj.Size);
            dbcmd.AddLongParam(
                
                "poll_id"
                
                , obj.Status);
            dbcmd.AddLongParam(
                
                "question_id"
                
                , obj.Id);
            
            // A non-zero affected-row count is the only signal that the row already existed.
            updated =
            dbcmd.ExecuteNonQuery() != 0;
        }
        if (!updated)
        {
            // With OR IGNORE, a conflict on the question_id primary key drops this insert quietly
            // instead of raising an error.
            using (  DBCmd dbcmd =
            db.MakeDBCmd(
                
              "INSERT OR IGNORE INTO question"+
              "("+
                  "question_id,"+
                  "op_opid,"+
                  "op_sig,"+
                  "poll_id"+
              ")"+
              " VALUES(?,?,?,?);"
              
            ))
            {
                dbcmd.SetConnection(dbconn);
                dbcmd.SetTransaction(dbtxn);

                // Here the parameter order follows the INSERT column list, which differs from the
                // UPDATE's order above.
                dbcmd.AddLongParam(
                    
                    "question_id"
                    
                    , obj.Id);
                dbcmd.AddLongParam(
                    
                    "op_opid"
                    
                    , obj.Kind);
                dbcmd.AddLongParam(
                    
                    "op_sig"
                    
                    , obj.Size);
                dbcmd.AddLongParam(
                    
                    "poll_id"
                    
                    , obj.Status);
                
                dbcmd.ExecuteNonQuery();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CompactRecord FindEntry(DBConn dbconn, DBTxn dbtxn, long id, int kind)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT op_opid, op_sig, poll_id"+
                    " FROM question"+
                    " WHERE question_id = ? AND poll_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("poll_id",
                kind
            );
            using (DbDataReader reader = dbcmd.ExecuteReader())
            {
                if (reader.Read())
                {
                     // Id and Kind are copied from the arguments rather than read back; Size and
                     // Status come from the first two selected columns by ordinal.
                     return new CompactRecord() {
                        Id
                          = id,
                        Kind
                          = kind,
                        

                        Size
                           = reader.GetInt64(0),
                        Status
                           = reader.GetInt32(1),
                        
                     };
                }
            }
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Nullable<int> FindSequence(DBConn dbconn, DBTxn dbtxn, long size, int kind)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT question_id"+
                    " FROM question"+
                    " WHERE poll_id = ? AND op_opid = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("poll_id",
                size
            );
            dbcmd.AddLongParam("op_opid",
                kind
            );
            using (DbDataReader reader = dbcmd.ExecuteReader())
            {
                if (reader.Read())
                {
                     // The int read here becomes the Nullable<int> result through implicit
                     // conversion; only an empty result gives null.
                     return reader.GetInt32(0);
                }
            }
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEntryState(DBConn dbconn, DBTxn dbtxn, long id, int kind)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "DELETE FROM question"+
                    " WHERE question_id = ? AND poll_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("poll_id",
                kind
            );
            dbcmd.ExecuteNonQuery();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountEntries(DBConn dbconn, DBTxn dbtxn)
    {
        int total = 0;
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT COUNT(*)"+
                    " FROM question"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);

            object count =
                dbcmd.ExecuteScalar();

            // ExecuteScalar yields null only when no row comes back; COUNT(*) gives one row even
            // for an empty table, so an empty table reports 0 through the count itself.
            // Convert.ToInt32 throws OverflowException if the count exceeds int.MaxValue.
            if (count != null)
            {
                total =
                    Convert.ToInt32(count);
            }

            return total;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<CompactRecord> LoadEntriesByIds(DBConn dbconn, DBTxn dbtxn, long[] ids)
    {
        var idList =
            new StringBuilder();
        // A separator goes before every element except the first, so the list has no leading or
        // trailing comma.
        for(int i=0; i<ids.Length; i++)
        {
            idList.Append(i==0 ? "" : ", ");
            // The values are longs formatted with InvariantCulture, so the SQL text gets only
            // digits and a possible minus sign, whatever the current culture is.
            idList.Append(ids[i].ToString(CultureInfo.InvariantCulture));
        }

        var result =
            new List<CompactRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT poll_id, op_opid, op_sig, question_id"+
                    " FROM question"+
                    " WHERE question_id IN ("
                            +idList.ToString()+
                           ");"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                // Each row becomes a new record whose fields are filled by column ordinal in
                // SELECT-list order; reordering that list changes which field each value lands in.
                while (reader.Read())
                {
                    var item =
                        new CompactRecord();
                    item.Id =
                        reader.GetInt64(0);
                    item.Kind =
                        reader.GetInt32(1);
                    item.Size =
                        reader.GetInt64(2);
                    item.Status =
                        reader.GetInt32(3);
                    result.Add(item);
                }
            }

        }
        return result;


    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<CompactRecord> LoadEntriesByOwner(DBConn dbconn, DBTxn dbtxn, long id)
    {
        var result =
            new List<CompactRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT poll_id, op_opid, op_sig, question_id"+
                    " FROM question"+
                    " WHERE op_opid > ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("op_opid",
                id
            );

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item =
                        new CompactRecord();
                    item.Id =
                        reader.GetInt64(0);
                    item.Kind =
                        reader.GetInt32(1);
                    item.Size =
                        reader.GetInt64(2);
                    item.Status =
                        reader.GetInt32(3);
                    result.Add(item);
                }
            }

        }
        return result;


    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountEntriesByKind(DBConn dbconn, DBTxn dbtxn, int kind)
    {
        int total = 0;
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT COUNT(*)"+
                    " FROM question"+
                    " WHERE op_opid = ?"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("op_opid",
                kind
            );

            object count =
                dbcmd.ExecuteScalar();

            if (count != null)
            {
                total =
                    Convert.ToInt32(count);
            }

            return total;
        }
    }
}

/// <summary>
/// Reads and writes rows of question_option_association, one row per (poll_id, question_id,
/// option_index) as SaveLink keeps them. The table itself declares no key, so that
/// one-row-per-triple rule rests on every writer using SaveLink's update-then-insert.
/// </summary>
internal class LinkDataAccess
{
    private DBInterface db;
    
    public LinkDataAccess(DBInterface db)
    {
        this.db = db;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RunLinkCleanupCommand(DBConn dbconn, DBTxn dbtxn)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "CREATE TABLE IF NOT EXISTS question_option_association "+
                    "("+
                      "poll_id           INTEGER, "+
                      "question_id       INTEGER, "+
                      "option_index      INTEGER, "+
                      "count             INTEGER, "+
                      "ts_claim          INTEGER"+
                    ")"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.ExecuteNonQuery();
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveLink(DBConn dbconn, DBTxn dbtxn, IndexedRecord obj)
    {
        bool updated=false;
        using (  DBCmd dbcmd =
        db.MakeDBCmd(
            
          "UPDATE OR IGNORE question_option_association"+
          " SET count = ?, ts_claim = ?"+
          " WHERE poll_id = ?"+
          " AND question_id = ?"+
          " AND option_index = ?;"
          
        ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);

            dbcmd.AddLongParam(
                
                "count"
                
                , obj.Position);
            // ts_claim is bound to the constant 0 in both branches, so an update also resets any
            // earlier ts_claim value to 0.
            dbcmd.AddLongParam(
                
                "ts_claim"
                
                , 0);
            dbcmd.AddLongParam(
                
                "poll_id"
                
                , obj.Kind);
            dbcmd.AddLongParam(
                
                "question_id"
                ,
                         obj.Id
                       );
            dbcmd.AddLongParam(
                
                "option_index"
                
                , obj.Index);
            
            // The insert below runs only when this update matched no row for the triple.
            updated =
            dbcmd.ExecuteNonQuery() != 0;
        }
        if (!updated)
        {
            using (  DBCmd dbcmd =
            db.MakeDBCmd(
                
              "INSERT OR IGNORE INTO question_option_association"+
              "("+
                "poll_id,"+
                "question_id,"+
                "option_index,"+
                "count,"+
                "ts_claim"+
              ")"+
              " Values"+
              "("+
                "?," +
                "?," +
                "?," +
                "?," +
                "?" +
              ");"
              
            ))
            {
                dbcmd.SetConnection(dbconn);
                dbcmd.SetTransaction(dbtxn);

                // The same five values are bound again, this time in INSERT column order.
                dbcmd.AddLongParam(
                    
                    "poll_id"
                    
                    , obj.Kind);
                dbcmd.AddLongParam(
                    
                    "question_id"
                    ,
                             obj.Id
                           );
                dbcmd.AddLongParam(
                    
                    "option_index"
                    
                    , obj.Index);
                dbcmd.AddLongParam(
                    
                    "count"
                    
                    , obj.Position);
                dbcmd.AddLongParam(
                    
                    "ts_claim"
                    
                    , 0);
                
                dbcmd.ExecuteNonQuery();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<int> LoadLinkTargets(DBConn dbconn, DBTxn dbtxn, long id, long kind)
    {
        var result =
            new List<int>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT option_index"+
                    " FROM question_option_association"+
                    " WHERE question_id = ?"+
                    " AND poll_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("poll_id",
                kind
            );

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())

            {
                while (reader.Read())
                {
                    result.Add(
                        reader.GetInt32(0)
                    );
                }
            }
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<IndexedRecord> LoadLinksByOwner(DBConn dbconn, DBTxn dbtxn, long id)
    {
        var result =
            new List<IndexedRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT poll_id, question_id, option_index, count, ts_claim"+
                    " FROM question_option_association"+
                    " WHERE poll_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("poll_id",
                id
            );

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item =
                        new IndexedRecord();
                    item.Id =
                        id;
                    item.Kind =
                        reader.GetInt32(0);
                    item.Index =
                        reader.GetInt32(1);
                    item.Position =
                        reader.GetInt64(2);
                    result.Add(item);
                }
            }
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<IndexedRecord>
    LoadLinksByOwnerAndKind(
      DBConn dbconn, DBTxn dbtxn,
      long id, int kind)
    {
        var result =
            new List<IndexedRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT option_index, count, ts_claim"+
                    " FROM question_option_association"+
                    " WHERE poll_id = ?"+
                    " AND question_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("poll_id",
                id
            );
            dbcmd.AddLongParam("question_id",
                kind
            );

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item =
                        new IndexedRecord();
                    item.Id =
                        id;
                    item.Kind =
                        reader.GetInt32(0);
                    item.Index =
                        reader.GetInt32(1);
                    item.Position =
                        reader.GetInt64(2);
                    result.Add(item);
                }
            }
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLinkWeight(DBConn dbconn, DBTxn dbtxn, long id, long kind, long position)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "DELETE"+
                    " FROM question_option_association"+
                    " WHERE question_id = ?"+
                    " AND poll_id = ?"+
                    " AND option_index = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("poll_id",
                kind
            );
            dbcmd.AddLongParam("option_index",
                position
            );
            dbcmd.ExecuteNonQuery();
        }
    }
}

/// <summary>
/// Reads and writes rows of question_option_value keyed by (question_id, option_index, vote_index),
/// and numbers newly inserted rows from an in-memory counter. The counter starts at the firstId
/// given to each instance and is never read back from the table.
/// </summary>
internal class RecordDataAccess
{
    private DBInterface db;
    
    public RecordDataAccess(DBInterface db, long firstId)
    {
        this.db = db;
        this.nextId = firstId;
    }
    /// <summary>
    /// The next pair_id to hand out; it is only changed through Interlocked, so concurrent savers
    /// never see the same value.
    /// </summary>
    private long nextId;
    
    private long AllocateId()
    {
        // Interlocked.Increment returns the incremented value, so subtracting 1 yields the value
        // held before the call. Example: with firstId 100, the first call returns 100 and leaves
        // 101, and the second returns 101.
        return
            Interlocked.Increment(
                ref nextId
            ) - 1;
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetStorage(DBConn dbconn, DBTxn dbtxn)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "CREATE TABLE IF NOT EXISTS question_option_value"+
                    "("+
                      "pair_id       INTEGER, "+
                      "question_id   INTEGER, "+
                      "option_index  INTEGER, "+
                      "vote_index    INTEGER, "+
                      "vote          TEXT"+
                    ")"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.ExecuteNonQuery();
        }
        // The index columns are the key used by SaveRecord's update, by UpdateRecordFlags' delete,
        // and by LoadRecordsByOwner's filter plus its ORDER BY vote_index.
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "CREATE INDEX IF NOT EXISTS Qvoteidx"+
                    " ON question_option_value(question_id, option_index, vote_index)"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.ExecuteNonQuery();
        }
    }
    
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveRecord(DBConn dbconn, DBTxn dbtxn, TimestampedRecord obj)
    {
        bool updated=false;
        using (  DBCmd dbcmd =
        db.MakeDBCmd(
            
          "UPDATE OR IGNORE question_option_value"+
          " SET pair_id = ?, vote = ?"+
          " WHERE question_id = ?"+
          " AND option_index = ?"+
          " AND vote_index = ?;"
          
        ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);

            dbcmd.AddLongParam(
                
                "pair_id"
                
                , obj.Revision);
            dbcmd.AddStringParam(
                
                "vote"
                
                , obj.Name);
            dbcmd.AddLongParam(
                
                "question_id"
                
                , obj.Id);
            dbcmd.AddLongParam(
                
                "option_index"
                
                , obj.Kind);
            dbcmd.AddLongParam(
                
                "vote_index"
                
                , obj.Modified);
            
            updated =
            dbcmd.ExecuteNonQuery() != 0;
        }
        if (!updated)
        {
            // A new pair_id is drawn only when the update touched no row; an update writes the
            // record's Revision there instead.
            long newId;
            // The id is drawn before the insert and is not handed back, even when OR IGNORE drops
            // the insert, so pair_id values can have gaps. The new value is also not written back
            // to obj.
            newId =
              AllocateId();
            using (  DBCmd dbcmd =
            db.MakeDBCmd(
                
              "INSERT OR IGNORE INTO question_option_value"+
              "("+
                  "pair_id,"+
                  "question_id,"+
                  "option_index,"+
                  "vote_index,"+
                  "vote" +
              ")"+
              " VALUES(?,?,?,?,?);"
              
            ))
            {
                dbcmd.SetConnection(dbconn);
                dbcmd.SetTransaction(dbtxn);

                dbcmd.AddLongParam(
                    
                    "pair_id"
                    
                    , newId);
                dbcmd.AddLongParam(
                    
                    "question_id"
                    
                    , obj.Id);
                dbcmd.AddLongParam(
                    
                    "option_index"
                    
                    , obj.Kind);
                dbcmd.AddLongParam(
                    
                    "vote_index"
                    
                    , obj.Modified);
                dbcmd.AddStringParam(
                    
                    "vote"
                    
                    , obj.Name);
                
                dbcmd.ExecuteNonQuery();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TimestampedRecord[] LoadRecordsByOwner(DBConn dbconn, DBTxn dbtxn, long id, int kind)
    {
        var result =
            new List<TimestampedRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT vote_index, pair_id, vote"+
                    " FROM question_option_value"+
                    " WHERE question_id = ?"+
                    " AND option_index = ?"+
                    " ORDER BY vote_index ASC;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("option_index",
                kind
            );

            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item =
                        new TimestampedRecord();
                    item.Id =
                        id;
                    item.Kind =
                        kind;

                    item.Modified =
                        reader.GetInt64(0);
                    item.Revision =
                        reader.GetInt32(1);
                    item.Name =
                        reader.GetString(2);
                    
                    result.Add(item);
                }
            }
        }
        return result.ToArray();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecordFlags(DBConn dbconn, DBTxn dbtxn, long id, long kind, long revision)
    {
        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "DELETE FROM question_option_value"+
                    " WHERE question_id = ?"+
                    " AND option_index = ?"+
                    " AND vote_index = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            dbcmd.AddLongParam("option_index",
                kind
            );
            dbcmd.AddLongParam("vote_index",
                revision
            );
            dbcmd.ExecuteNonQuery();
        }
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public int[] LoadRecordKeys(DBConn dbconn, DBTxn dbtxn, string name)
    {
        var result =
            new List<int>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT DISTINCT option_index"+
                    " FROM question_option_value"+
                    " WHERE vote = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddStringParam("vote",
                name
            );
            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(
                        reader.GetInt32(0)
                    );
                }
            }

        }
        return result.ToArray();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TimestampedRecord[] LoadRecordsByKindAndName(DBConn dbconn, DBTxn dbtxn, int kind, string name)
    {
        var result =
            new List<TimestampedRecord>();

        using (DBCmd dbcmd =
                db.MakeDBCmd(
                    
                    
                    "SELECT question_id, vote_index, pair_id"+
                    " FROM question_option_value"+
                    " WHERE option_index = ?"+
                    " AND vote = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("option_index",
                kind
            );
            dbcmd.AddStringParam("vote",
                name
            );
            using (DbDataReader reader =
                                    dbcmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item =
                        new TimestampedRecord();
                    item.Id =
                        reader.GetInt64(0);

                    item.Modified =
                        reader.GetInt64(1);
                    item.Revision =
                        reader.GetInt32(2);

                    
                    item.Kind =
                        kind;
                    item.Name =
                        name;
                    result.Add(item);
                }
            }
        }
        return result.ToArray();
    }
}

/// <summary>
/// Stores one count per question_id in question_option_count, kept to one row per question by
/// SaveLinkCode's update-then-insert.
/// </summary>
internal class CounterDataAccess
{
    private DBInterface db;
    
    public CounterDataAccess(DBInterface db)
    {
        this.db = db;
    }
    
    /// <summary>
    /// The table definition is static, so every instance runs the same text, and internal, so other
    /// code in the assembly can read it.
    /// </summary>
    internal static readonly string statementText =
        "CREATE TABLE IF NOT EXISTS question_option_count"+
        "("+
          "question_id   INTEGER, "+
          "option_index  INTEGER, "+
          "count         INTEGER,"+
          "update_index  INTEGER"+
        ")";
    /// <summary>
    /// Creates the count table if absent; existing rows are kept on repeat calls.
    /// </summary>
    public void ExecuteStatement(
        DBConn dbconn, DBTxn dbtxn)
    {
        using (DBCmd dbcmd =
            db.MakeDBCmd(
                statementText))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.ExecuteNonQuery();
        }
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long FindLinkCode(
        DBConn dbconn, DBTxn dbtxn, long id)
    {
        using (DBCmd dbcmd =
            db.MakeDBCmd(
                "SELECT count"+
                " FROM question_option_count"+
                " WHERE question_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("question_id",
                id
            );
            using (DbDataReader reader =
                dbcmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    return reader.GetInt32(0);
                }
            }
        }
        return 0;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SaveLinkCode(
            DBConn dbconn,
            DBTxn dbtxn,
            long id,
            long value)
    {

        // attempt to update the count
        bool updated=false;
        using (DBCmd dbcmd =
            db.MakeDBCmd(
                "UPDATE OR IGNORE question_option_count"+
                " SET count = ?"+
                " WHERE question_id = ?;"
                ))
        {
            dbcmd.SetConnection(dbconn);
            dbcmd.SetTransaction(dbtxn);
            dbcmd.AddLongParam("count",
                value
            );
            dbcmd.AddLongParam("question_id",
                id
            );
            // A non-zero affected-row count means a row for this question_id already existed.
            updated = dbcmd.ExecuteNonQuery() != 0;
        }
        // if the update failed, auto add the count.
        if (!updated)
        {
            using (DBCmd dbcmd =
                    db.MakeDBCmd(
                        "INSERT OR IGNORE INTO question_option_count"+
                        "("+
                          "question_id,"+
                          "count,"+
                          "update_index"+
                        ")"+
                        " VALUES (?, ?, 0);"
                        ))
            {
                dbcmd.SetConnection(dbconn);
                dbcmd.SetTransaction(dbtxn);
                // Parameters follow the placeholder order; update_index is a literal in the SQL
                // and is not bound.
                dbcmd.AddLongParam("question_id",
                    id
                );
                dbcmd.AddLongParam("count",
                    value
                );
                dbcmd.ExecuteNonQuery();
            }
        }
    }
}

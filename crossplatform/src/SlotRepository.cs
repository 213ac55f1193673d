/*
 * Reads and writes IntervalRecord rows through a DBInterface on the caller's connection and
 * transaction. Three loaders run a query and map each returned row, in reader order, to an
 * IntervalRecord by column position. Three writers share an update-then-insert pattern: they run
 * an update first and return if it touched a row. Otherwise they insert a new row in which the
 * three value positions are zero, except the one that method sets. SaveSlot, ReplaceSlot and
 * MergeSlot each put their value in a different one of those three positions.
 */
using System;
using System.Collections.Generic;

using syrinex.orm.dbinterface;

class SlotRepository
{
    DBInterface _db;

    public SlotRepository(DBInterface db)
    {
        _db = db;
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
    /// Internal so other code can reuse the same clear command. It is resolved once, at static
    /// initialisation.
    /// </summary>
    internal static readonly string ClearCommandText = Module.ae<string>(978738459);

    /// <summary>
    /// Returns an empty list, never null, when the query yields no rows.
    /// </summary>
    internal List<IntervalRecord> LoadSlots(DBConn conn, DBTxn txn,
        long id)
    {
        List<IntervalRecord> result = new List<IntervalRecord>();
        using (DBCmd cmd = _db.MakeDBCmd(Module.ab<string>(541476666)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.aa<string>(580019616), id);
            using (System.Data.Common.DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    IntervalRecord record = new IntervalRecord();
                    // Column 0 is read as a 32-bit integer and columns 1 to 4 as 64-bit, so the
                    // order of these reads must match the column order and types the query
                    // returns.
                    record.Version = reader.GetInt32(0);
                    record.Start = reader.GetInt64(1);
                    record.End = reader.GetInt64(2);
                    record.Step = reader.GetInt64(3);
                    record.Span = reader.GetInt64(4);
                    result.Add(record);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the same row mapping as LoadSlots, but the query binds a key parameter instead of the
    /// id.
    /// </summary>
    internal List<IntervalRecord> LoadSlotsByKey(DBConn conn, DBTxn txn,
        long key)
    {
        List<IntervalRecord> result = new List<IntervalRecord>();
        using (DBCmd cmd = _db.MakeDBCmd(Module.ab<string>(-1195518930)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddLongParam(Module.u<string>(-1345373796), key);
            using (System.Data.Common.DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    IntervalRecord record = new IntervalRecord();
                    record.Version = reader.GetInt32(0);
                    record.Start = reader.GetInt64(1);
                    record.End = reader.GetInt64(2);
                    record.Step = reader.GetInt64(3);
                    record.Span = reader.GetInt64(4);
                    result.Add(record);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Binds no parameters, so every row the command returns ends up in the list.
    /// </summary>
    internal List<IntervalRecord> LoadAllSlots(DBConn conn, DBTxn txn)
    {
        List<IntervalRecord> result = new List<IntervalRecord>();
        using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(2015627777)))
        {
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            using (System.Data.Common.DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    IntervalRecord record = new IntervalRecord();
                    record.Version = reader.GetInt32(0);
                    record.Start = reader.GetInt64(1);
                    record.End = reader.GetInt64(2);
                    record.Step = reader.GetInt64(3);
                    record.Span = reader.GetInt64(4);
                    result.Add(record);
                }
            }
        }
        return result;
    }

    internal void SaveSlot(DBConn conn, DBTxn txn,
        int version, long id, long start)
    {
        using (DBCmd updateCmd = _db.MakeDBCmd(Module.ad<string>(1585369491)))
        {
            updateCmd.SetConnection(conn);
            updateCmd.SetTransaction(txn);
            // The int version is widened to long to fit AddLongParam, and no value is lost.
            updateCmd.AddLongParam(Module.q<string>(521815226), version);
            updateCmd.AddLongParam(Module.ac<string>(1948154367), id);
            updateCmd.AddLongParam(Module.r<string>(-201770875), start);
            // ExecuteNonQuery reports the number of affected rows. Any nonzero count means a
            // matching row existed and was updated, so the insert is skipped. A count of zero
            // falls through to the insert below.
            if (updateCmd.ExecuteNonQuery() != 0)
            {
                return;
            }
        }
        using (DBCmd insertCmd = _db.MakeDBCmd(Module.v<string>(823234441)))
        {
            insertCmd.SetConnection(conn);
            insertCmd.SetTransaction(txn);
            insertCmd.AddLongParam(Module.w<string>(872837395), version);
            insertCmd.AddLongParam(Module.ad<string>(-1101837722), id);
            insertCmd.AddLongParam(Module.ac<string>(1822214407), start);
            // A newly inserted row carries start in the third position and zero in the fourth and
            // fifth. ReplaceSlot and MergeSlot fill those same positions with their own value.
            insertCmd.AddLongParam(Module.ab<string>(719099523), 0);
            insertCmd.AddLongParam(Module.ac<string>(-952471622), 0);
            insertCmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Follows SaveSlot's update-then-insert order, but with its own update text and a separate
    /// insert command.
    /// </summary>
    internal void ReplaceSlot(DBConn conn, DBTxn txn,
        int version, long id, long value)
    {
        using (DBCmd updateCmd = _db.MakeDBCmd(Module.aa<string>(-1769706094)))
        {
            updateCmd.SetConnection(conn);
            updateCmd.SetTransaction(txn);
            updateCmd.AddLongParam(Module.u<string>(-1345373796), version);
            updateCmd.AddLongParam(Module.aa<string>(580019616), id);
            updateCmd.AddLongParam(Module.r<string>(1152738885), value);
            if (updateCmd.ExecuteNonQuery() != 0)
            {
                return;
            }
        }
        using (DBCmd insertCmd = _db.MakeDBCmd(Module.ad<string>(404987569)))
        {
            insertCmd.SetConnection(conn);
            insertCmd.SetTransaction(txn);
            insertCmd.AddLongParam(Module.ad<string>(-1429688814), version);
            insertCmd.AddLongParam(Module.ac<string>(1948154367), id);
            insertCmd.AddLongParam(Module.q<string>(-2091344170), 0);
            // On insert, value goes in the fourth position and the third and fifth are zero. For
            // example, a call with id 7 and value 30 that finds no matching row inserts (version,
            // 7, 0, 30, 0).
            insertCmd.AddLongParam(Module.ad<string>(-763367458), value);
            insertCmd.AddLongParam(Module.ae<string>(-953205563), 0);
            insertCmd.ExecuteNonQuery();
        }
    }

    internal void MergeSlot(DBConn conn, DBTxn txn,
        int version, long id, long value)
    {
        using (DBCmd updateCmd = _db.MakeDBCmd(Module.t<string>(1027935149)))
        {
            updateCmd.SetConnection(conn);
            updateCmd.SetTransaction(txn);
            updateCmd.AddLongParam(Module.u<string>(-1345373796), version);
            updateCmd.AddLongParam(Module.v<string>(878968342), id);
            updateCmd.AddLongParam(Module.t<string>(962900088), value);
            if (updateCmd.ExecuteNonQuery() != 0)
            {
                return;
            }
        }
        // Reuses SaveSlot's insert text and its third-position parameter name, but binds zero
        // there and puts value in the fifth position.
        using (DBCmd insertCmd = _db.MakeDBCmd(Module.v<string>(823234441)))
        {
            insertCmd.SetConnection(conn);
            insertCmd.SetTransaction(txn);
            insertCmd.AddLongParam(Module.ac<string>(31205267), version);
            insertCmd.AddLongParam(Module.ab<string>(956468427), id);
            insertCmd.AddLongParam(Module.ac<string>(1822214407), 0);
            insertCmd.AddLongParam(Module.ad<string>(-763367458), 0);
            insertCmd.AddLongParam(Module.ae<string>(-953205563), value);
            insertCmd.ExecuteNonQuery();
        }
    }
}

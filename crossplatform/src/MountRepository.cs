/*
 * Stores and queries grants that link directory entries to share groups in the edsharegrants
 * table. Each method builds a command from the shared DBInterface and binds it to the caller's
 * connection and transaction, so several calls can run as one unit of work. The other statements
 * need the table, which Purge creates when it is absent. Writes use an update and insert only when
 * no row changed. The remaining methods read grants, delete them, move them to another entry, or
 * drop grants whose entry no longer exists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using syrinex.orm.dbinterface;
using syrinex.vfs;

/// <summary>
/// Data access for edsharegrants. Each row links one directory entry to one share group, with an
/// entrytype value.
/// </summary>
internal class MountRepository
{
    private DBInterface _db;
    public MountRepository(DBInterface db) { this._db = db; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Purge(DBConn conn, DBTxn txn)
    {
        // The table has no key or unique constraint. One row per entry and group is kept only by
        // the update-then-insert pattern in SaveMount and RefreshMount.
        using (DBCmd cmd = _db.MakeDBCmd("CREATE TABLE IF NOT EXISTS edsharegrants(edentryid INTEGER NOT NULL, sharegroup INTEGER NOT NULL, entrytype INTEGER NOT NULL)")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<PageSequence> ListMounts(DBConn conn, DBTxn txn, long entryId)
    {
        // Each row becomes a PageSequence. PageId is the queried entry, Index is sharegroup and
        // Sequence is entrytype. An entry with no grants gives an empty list, not null.
        List<PageSequence> result = new List<PageSequence>(); using (DBCmd cmd = _db.MakeDBCmd("SELECT sharegroup, entrytype FROM edsharegrants WHERE edentryid = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); using (var reader = cmd.ExecuteReader()) { while (reader.Read()) { var mount = new PageSequence(); mount.PageId = entryId; mount.Index = reader.GetInt32(0); mount.Sequence = reader.GetInt64(1); result.Add(mount); } } return result; }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<int> ListSlots(DBConn conn, DBTxn txn, long entryId)
    {
        // Only grants whose entrytype is 0 are returned.
        List<int> result = new List<int>(); using (DBCmd cmd = _db.MakeDBCmd("SELECT sharegroup FROM edsharegrants WHERE edentryid = ? AND entrytype = 0")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); using (var reader = cmd.ExecuteReader()) { while (reader.Read()) { result.Add(reader.GetInt32(0)); } } return result; }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertMount(DBConn conn, DBTxn txn, long entryId, int slot)
    {
        // Despite its name, this removes the grant row for the given entry and group. It changes
        // nothing when no such row exists.
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edsharegrants WHERE edentryid = ? AND sharegroup = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); cmd.AddLongParam("sharegroup", slot); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteMounts(DBConn conn, DBTxn txn, long entryId)
    {
        // Removes every grant for the entry across all groups.
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edsharegrants WHERE edentryid = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PageSequence GetMount(DBConn conn, DBTxn txn, long entryId, int slot)
    {
        // Created before the query, so a missing grant still returns a PageSequence with default
        // field values rather than null.
        var mount = new PageSequence();
        // Only the first matching row is read. Because the table has no unique constraint, any
        // duplicate rows are ignored here.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT entrytype FROM edsharegrants WHERE edentryid = ? AND sharegroup = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); cmd.AddLongParam("sharegroup", slot); using (var reader = cmd.ExecuteReader()) { if (reader.Read()) { mount.PageId = entryId; mount.Index = slot; mount.Sequence = reader.GetInt64(0); } return mount; } }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveMount(DBConn conn, DBTxn txn, long entryId, int slot, long value)
    {
        // Set from the update's row count and decides whether the insert branch runs.
        bool updated = false;
        // ExecuteNonQuery returns the number of rows changed. Zero means no grant exists yet for
        // this entry and group.
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edsharegrants SET entrytype = ? WHERE edentryid = ? AND sharegroup = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("entrytype", value); cmd.AddLongParam("edentryid", entryId); cmd.AddLongParam("sharegroup", slot); updated = cmd.ExecuteNonQuery() != 0; }
        if (!updated)
        {
            // Runs only when the update found no row. The VALUES list is positional, so it depends
            // on the column order of the CREATE TABLE statement.
            using (DBCmd insert = _db.MakeDBCmd("INSERT INTO edsharegrants VALUES (?, ?, ?)")) { insert.SetConnection(conn); insert.SetTransaction(txn); insert.AddLongParam("entryid", entryId); insert.AddLongParam("sharegroup", slot); insert.AddLongParam("entrytype", value); insert.ExecuteNonQuery(); }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshMount(DBConn conn, DBTxn txn, long entryId, int slot)
    {
        // The same update-then-insert pattern as SaveMount, with entrytype fixed at 0. That makes
        // the grant one that ListSlots returns.
        bool updated = false;
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edsharegrants SET entrytype = 0 WHERE edentryid = ? AND sharegroup = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("edentryid", entryId); cmd.AddLongParam("sharegroup", slot); updated = cmd.ExecuteNonQuery() != 0; }
        // Runs only when no row matched the update. For example, a first call for entry 7 and
        // group 3 inserts (7, 3, 0), and later calls just reset that row to 0.
        if (!updated)
        {
            using (DBCmd insert = _db.MakeDBCmd("INSERT INTO edsharegrants VALUES (?, ?, 0)")) { insert.SetConnection(conn); insert.SetTransaction(txn); insert.AddLongParam("entryid", entryId); insert.AddLongParam("sharegroup", slot); insert.ExecuteNonQuery(); }
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteMountsBySlot(DBConn conn, DBTxn txn, int slot)
    {
        // Removes the group's grants from every entry, for example before the group itself is
        // deleted.
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edsharegrants WHERE sharegroup = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("sharegroup", slot); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SetMountOffset(DBConn conn, DBTxn txn, long newId, long oldId)
    {
        // The ? marks are filled in the order the parameters are added, so newId must be added
        // before oldId. Every grant of oldId moves to newId. If newId already has grants for the
        // same groups, duplicates can result, because the table has no key.
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edsharegrants SET edentryid = ? WHERE edentryid = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("eidnew", newId); cmd.AddLongParam("eiold", oldId); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int ClearAll(DBConn conn, DBTxn txn)
    {
        // Deletes grants whose entry id has no matching id in edentries and returns how many rows
        // were removed, which is 0 when none were orphaned.
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edsharegrants" + " WHERE edentryid NOT IN" + " (SELECT id FROM edentries)")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); return cmd.ExecuteNonQuery(); }
    }
}

/*
 * Keeps groups in the edsharegroups table and gives each new row an id from an in-memory counter
 * instead of from the database. The counter starts at the value given to the constructor and is
 * advanced atomically, so inserts through one instance get distinct ids even across threads. That
 * start value must therefore lie above any id already stored. Callers supply the connection and
 * transaction, and Purge creates the table before first use. A group's Token, ExpiresAt and
 * IsActive are stored in the name, createdays and defaultgroup columns.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;

internal class SequenceRepository
{
    private DBInterface _db;
    /// <summary>
    /// Next id to hand out, shared by all inserts through this instance.
    /// </summary>
    private Int64 _nextId;
    public SequenceRepository(DBInterface db, Int64 firstId) { this._db = db; this._nextId = firstId; }
    /// <summary>
    /// Interlocked.Increment returns the new value, so subtracting one yields the value from before
    /// the increment: with firstId 100, the first call gives 100 and the second 101, even when
    /// calls race.
    /// </summary>
    private Int64 NextId() { return Interlocked.Increment(ref _nextId) - 1; }
    public void Purge(DBConn conn, DBTxn txn)
    {
        using (DBCmd cmd = _db.MakeDBCmd(PurgeCommand)) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InsertAccount(DBConn conn, DBTxn txn, UserGroup group)
    {
        // The id is taken before the insert runs, so a failed insert still uses up that number.
        var id = NextId();
        using (DBCmd cmd = _db.MakeDBCmd("INSERT INTO edsharegroups (id, name, createdays, defaultgroup) VALUES (?, ?, ?, ?)"))
        {
            // IsActive is stored as 1 or 0.
            cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("sharegroup", id); cmd.AddStringParam("name", group.Token); cmd.AddLongParam("createdays", group.ExpiresAt); cmd.AddLongParam("default", group.IsActive ? 1 : 0); cmd.ExecuteNonQuery();
        }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetEnabled(DBConn conn, DBTxn txn, Boolean enabled, long id)
    {
        // Writes the same 1/0 encoding as InsertAccount, which FindAccount and ListAccounts read
        // back as true only for exactly 1.
        using (DBCmd cmd = _db.MakeDBCmd("UPDATE edsharegroups SET defaultgroup = ? WHERE id = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("default", enabled ? 1 : 0); cmd.AddLongParam("id", id); cmd.ExecuteNonQuery(); }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public UserGroup FindAccount(DBConn conn, DBTxn txn, String name)
    {
        // Looks up by the name column, which holds the Token; null means no match, and if several
        // rows share a name only the first row read is returned.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT id, name, createdays, defaultgroup FROM edsharegroups WHERE name = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddStringParam("name", name); using (var reader = cmd.ExecuteReader()) { UserGroup group = null; if (reader.Read()) { group = new UserGroup(); group.Id = reader.GetInt64(0); group.Token = reader.GetString(1); group.ExpiresAt = reader.GetInt64(2); group.IsActive = reader.GetInt64(3) == 1; } return group; } }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<UserGroup> ListAccounts(DBConn conn, DBTxn txn)
    {
        List<UserGroup> result = new List<UserGroup>();
        // Builds a new UserGroup for each row; an empty table gives an empty list.
        using (DBCmd cmd = _db.MakeDBCmd("SELECT id, name, createdays, defaultgroup FROM edsharegroups")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); using (var reader = cmd.ExecuteReader()) { while (reader.Read()) { UserGroup group = null; group = new UserGroup(); group.Id = reader.GetInt64(0); group.Token = reader.GetString(1); group.ExpiresAt = reader.GetInt64(2); group.IsActive = reader.GetInt64(3) == 1; result.Add(group); } return result; } }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteAccount(DBConn conn, DBTxn txn, long id)
    {
        using (DBCmd cmd = _db.MakeDBCmd("DELETE FROM edsharegroups WHERE id = ?")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam("id", id); cmd.ExecuteNonQuery(); }
    }
    /// <summary>
    /// Created only if absent, so Purge keeps existing groups.
    /// </summary>
    internal static readonly string PurgeCommand = "CREATE TABLE IF NOT EXISTS edsharegroups(id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT DEFAULT 0, name TEXT NOT NULL, defaultgroup INTEGER, createdays INTEGER NOT NULL)";
}

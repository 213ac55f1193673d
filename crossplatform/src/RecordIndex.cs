/*
 * Keeps per-root rows in ORI_WAITERS, each identified by a root key, an id and a translatable file
 * name. SaveOrUpdateRecord writes a row by trying an update first and inserting only when nothing
 * matched. The read methods return a single entry, a list of entries or just the ids, and
 * DeleteAll empties the table. Every command is bound to the connection and transaction the caller
 * passes in.
 */
using System; using System.Collections.Generic; using System.Data.Common; using System.Text; using System.Runtime.CompilerServices;
using syrinex.orm.dbinterface;using syrinex.vfs;using crossplatform.define;
/// <summary>
/// Stores pending file-translation rows in ORI_WAITERS, keyed by root, id and translatable file.
/// </summary>
internal class RecordIndex { 
    /// <summary>
    /// Builds the commands; this class holds no connection of its own.
    /// </summary>
    private DBInterface _db;
    internal static readonly string ClearCommandText = (@"DELETE FROM ORI_WAITERS");
    internal RecordIndex(DBInterface db) { _db=db;}
    /// <summary>
    /// Runs inside the caller's transaction, so the clear takes effect only when that transaction
    /// commits.
    /// </summary>
    internal void DeleteAll(DBConn conn, DBTxn txn) { 
         using (DBCmd cmd = _db.MakeDBCmd(ClearCommandText)) {
               cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery();
         }
    }
    /// <summary>
    /// The update matches on root key, translatable file and id together. ORW_NUM is written only
    /// on insert, so a later call with a different num leaves the stored value unchanged. A null
    /// translated name is stored as an empty string in both branches. The root is bound from
    /// rootKey as a string.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void SaveOrUpdateRecord(DBConn conn, DBTxn txn, long root, string rootKey, string translated, string translatable, long lastModified, long num, bool processedOnce, bool processedChildrenOnce, int id) { bool updated = false;
         using (DBCmd update = _db.MakeDBCmd(@"UPDATE ORI_WAITERS SET ORW_TRANSLATED_FILE = @TLS, ORW_FILE_LAST_MODIFIED_MILLIS = @LAST,
          ORW_PROCESSED_ONCE = @PON, ORW_PROCESSED_CHILDREN_ONCE = @PCO
                            WHERE ORW_OH_ROOT = @ROOT AND ORW_TRANSLATABLE_FILE = @TFL AND ORW_ID = @ID") ){ 
            update.SetConnection(conn);
            update.SetTransaction(txn);
            update.AddStringParam(@"TLS", translated == null ? "" : translated);
            update.AddStringParam(@"TFL", translatable);
            update.AddLongParam(@"LAST", lastModified);
            update.AddLongParam(@"PON", processedOnce ? 1 : 0);
            update.AddLongParam(@"PCO", processedChildrenOnce ? 1 : 0);
            update.AddStringParam(@"ROOT", rootKey);
            update.AddLongParam(@"ID", id);
            updated = update.ExecuteNonQuery() != 0;}
         // This branch runs only when no row matched, so calling again with the same key updates
         // rather than duplicates.
         if(!updated){ using (DBCmd insert = _db.MakeDBCmd(@"INSERT INTO ORI_WAITERS (ORW_OH_ROOT, ORW_ID, ORW_NUM,
                   ORW_TRANSLATABLE_FILE, ORW_TRANSLATED_FILE, ORW_FILE_LAST_MODIFIED_MILLIS,
                           ORW_PROCESSED_ONCE, ORW_PROCESSED_CHILDREN_ONCE)
         VALUES (@ROOT, @ID, @NUM, @TFL, @TLS, @LAST,
                           @PON, @PCO)") ){
              // The insert sets the same fields as the update plus ORW_NUM, with the root again
              // bound from rootKey.
              insert.SetConnection(conn); insert.SetTransaction(txn); insert.AddLongParam(@"ID", id); insert.AddLongParam(@"NUM", num );
              insert.AddStringParam(@"TLS", translated == null ? "" : translated);
              insert.AddStringParam(@"ROOT", rootKey);
              insert.AddStringParam(@"TFL", translatable);
              insert.AddLongParam(@"LAST", lastModified);
              insert.AddLongParam(@"PON", processedOnce ? 1 : 0);
              insert.AddLongParam(@"PCO", processedChildrenOnce ? 1 : 0);
              insert.ExecuteNonQuery(); }}
    }
    /// <summary>
    /// Finds a row by root key and id alone, without the translatable file, and returns the first
    /// row read or null; a null root throws before any query runs. Columns map in order to Id,
    /// Index, Kind, Path, Owner, Hash, MutateCount and IsDirectory, so Id holds the root, Index the
    /// id and Kind the num.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IndexedVfsEntry FindByKey(DBConn conn, DBTxn txn, string root, int id) { if (root == null) { throw new ArgumentException(@"Requires the root argument"); }
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT ORW_OH_ROOT, ORW_ID, ORW_NUM, ORW_TRANSLATABLE_FILE,
                      ORW_TRANSLATED_FILE, ORW_FILE_LAST_MODIFIED_MILLIS,
                       ORW_PROCESSED_ONCE, ORW_PROCESSED_CHILDREN_ONCE
                             FROM ORI_WAITERS WHERE ORW_OH_ROOT = @ROOT AND ORW_ID = @ID") ){ 
            cmd.SetConnection(conn);
            cmd.SetTransaction(txn);
            cmd.AddStringParam(@"ROOT", root);
            cmd.AddLongParam(@"ID", id );
            using (DbDataReader reader = cmd.ExecuteReader()){ if(reader.Read()){ return(new IndexedVfsEntry { Id = reader.GetInt32(0) ,
            Index = reader.GetInt32(1), Kind = (VfsKind) reader.GetInt32(2), Path = reader.GetString(3),  Owner = reader.GetString(4),
            Hash = reader.GetString(5),   MutateCount = reader.GetInt64(6),   IsDirectory = reader.GetInt32(7) == 1 } ); }}}
         return null;
    }
    /// <summary>
    /// Reads every row using the same column mapping as FindByKey; an empty table gives an empty
    /// list.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<IndexedVfsEntry> ListAll(DBConn conn, DBTxn txn) { List<IndexedVfsEntry> entries = new List<IndexedVfsEntry>();
         // Sorted by root and then id, so entries for one root come out together.
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT ORW_OH_ROOT, ORW_ID, ORW_NUM, ORW_TRANSLATABLE_FILE, ORW_TRANSLATED_FILE, ORW_FILE_LAST_MODIFIED_MILLIS, ORW_PROCESSED_ONCE, ORW_PROCESSED_CHILDREN_ONCE
                                    FROM ORI_WAITERS ORDER BY ORW_OH_ROOT, ORW_ID") ){
          cmd.SetConnection(conn); cmd.SetTransaction(txn);
          using (DbDataReader reader = cmd.ExecuteReader()){ while (reader.Read()){ IndexedVfsEntry entry = new IndexedVfsEntry(); entry.Id = reader.GetInt64(0);
          entry.Index = reader.GetInt32(1); entry.Kind = (VfsKind) reader.GetInt32(2); entry.Path = reader.GetString(3); entry.Owner = reader.GetString(4);
          entry.Hash = reader.GetString(5); entry.MutateCount = reader.GetInt64(6);
            entry.IsDirectory = reader.GetInt32(7) == 1;
          entries.Add(entry);}}}
        return entries; }
    /// <summary>
    /// Returns all rows for one root using that same mapping; unlike the other lookups, the root is
    /// bound here as a number rather than a string.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<IndexedVfsEntry> ListByParent(DBConn conn, DBTxn txn, long root) { List<IndexedVfsEntry> entries = new List<IndexedVfsEntry>();
         // No ordering is given, so the order of rows within a root is not fixed.
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT ORW_OH_ROOT, ORW_ID, ORW_NUM, ORW_TRANSLATABLE_FILE, ORW_TRANSLATED_FILE, ORW_FILE_LAST_MODIFIED_MILLIS, ORW_PROCESSED_ONCE, ORW_PROCESSED_CHILDREN_ONCE
                                    FROM ORI_WAITERS WHERE ORW_OH_ROOT = @ROOT") ){
           cmd.SetConnection(conn); cmd.SetTransaction(txn);
           cmd.AddLongParam(@"ROOT", root);
          using (DbDataReader reader = cmd.ExecuteReader() ){ while (reader.Read()){ IndexedVfsEntry entry = new IndexedVfsEntry(); entry.Id = reader.GetInt64(0); entry.Index = reader.GetInt32(1);
          entry.Kind = (VfsKind) reader.GetInt32(2); entry.Path = reader.GetString(3); entry.Owner = reader.GetString(4);
          entry.Hash = reader.GetString(5); entry.MutateCount = reader.GetInt64(6);
                entry.IsDirectory = reader.GetInt32(7) == 1; entries.Add(entry); }}}
        return entries;
    }
    /// <summary>
    /// The root is matched as a string, the way SaveOrUpdateRecord stores it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<int> ListIdsByName(DBConn conn, DBTxn txn, string root) { List<int> ids = new List<int>();
         // Ids come highest first, and a root with no rows gives an empty list.
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT ORW_ID FROM ORI_WAITERS WHERE ORW_OH_ROOT = @ROOT ORDER BY ORW_ID DESC") ){
           cmd.SetConnection(conn); cmd.SetTransaction(txn);
           cmd.AddStringParam(@"ROOT", root);
          using (DbDataReader reader = cmd.ExecuteReader()){ while (reader.Read()){ ids.Add(reader.GetInt32(0));}}}
        return ids; }
}

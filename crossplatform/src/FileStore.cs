/*
 * Keeps output-folder rows in OUTPUT_HANDLES and hands out the stamp values written to OH_MOB.
 * Every method runs its SQL on the caller's connection and transaction, so nothing here commits on
 * its own. InsertEntry picks a new negative root through NextFreeRoot. The update methods each
 * change one set of columns, taking a fresh stamp from NextSequence before running. ResetStore
 * empties the table, re-adds the root -1 entry through InsertRepoRoot and sets the counter back to
 * 2. The three read methods map each row into a VfsEntry using the same column order.
 */
using System; using System.Collections.Generic; using System.Data.Common; using System.IO; using System.Runtime.CompilerServices; using System.Threading;using syrinex.orm.dbinterface;using syrinex.vfs;using syrinex.platform;using P3Msgs=crossplatform.define.P3Msgs; using crossplatform.define; using System.Linq;
/// <summary>
/// Stores the output-folder rows in OUTPUT_HANDLES. Every change stamps OH_MOB with a value from a
/// shared counter, so later writes carry higher stamps.
/// </summary>
internal class FileStore { 
    /// <summary>
    /// Builds every command; the connection and transaction come from each call instead of being
    /// held here.
    /// </summary>
    private DBInterface _db;
    /// <summary>
    /// Next stamp to hand out, seeded by the constructor; NextSequence, ResetStore and ReadSequence
    /// all work on this one value.
    /// </summary>
    private long _sequence;
    private readonly static string ClearCommandText = (@"DELETE FROM OUTPUT_HANDLES");
    internal FileStore(DBInterface db, long sequence) { _db=db;_sequence=sequence;}
    /// <summary>
    /// Roots are allocated downward: the new root is one below the current smallest OH_ROOT, so a
    /// smallest root of -4 gives -5. If that result is -2 or more it becomes -3; for example, when
    /// only the -1 entry exists, -1 - 1 = -2 is raised to -3. So this method returns either -1 or a
    /// value of -3 or less. A Grid file skips the query and always gets -1.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private long NextFreeRoot(DBConn conn, DBTxn txn, bool isGrid) { if(isGrid){ return -1; }
         long root = 0; using (DBCmd cmd = _db.MakeDBCmd(@"SELECT MIN(OH_ROOT) FROM OUTPUT_HANDLES") ){ cmd.SetConnection(conn); cmd.SetTransaction(txn); using (DbDataReader reader = cmd.ExecuteReader()){ if(reader.Read()){   { root = reader.GetInt64(0) - 1; }}}}
         if( (root >= - 2) ) { root = -3; }
         return root;
    }
    /// <summary>
    /// Returns the value from before the increment, so a counter at 2 hands out 2 and moves to 3.
    /// Interlocked keeps concurrent callers from receiving the same stamp.
    /// </summary>
    private long NextSequence() { return( Interlocked.Increment(ref _sequence) - 1 ); }
    /// <summary>
    /// Runs the clear command, then re-creates the default root -1 entry, so the table is never
    /// left without it. Setting the counter to 2 makes the next stamp 2.
    /// </summary>
    internal void ResetStore(DBConn conn, DBTxn txn) { using (DBCmd cmd = _db.MakeDBCmd(ClearCommandText)) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); } InsertRepoRoot(_db, conn, txn); _sequence = 2; }
    /// <summary>
    /// Writes the fixed root -1 entry. The directory is the placeholder RELATIVE_PENDING when the
    /// platform uses relative repo paths, and otherwise Pending.p3 under the repo parent folder.
    /// Because it is static, it can run with any DBInterface; ResetStore calls it right after
    /// clearing the table.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void InsertRepoRoot(DBInterface db, DBConn conn, DBTxn txn) { string dir; if (PlatformSupport.UsesRelativeRepoPaths) { dir = @"RELATIVE_PENDING"; }
                                                                                   else { dir = Path.Combine(PlatformSupport.RepoParentFolder, @"Pending.p3");}
        using (DBCmd cmd = db.MakeDBCmd(@"INSERT INTO OUTPUT_HANDLES (OH_ROOT, OH_VFS_KIND, OH_DIR, OH_FILE, OH_PASSWORD
                                          , OH_MUTATE_CNT, OH_EPHEMERAL, OH_CONSIDER_DELETION, OH_MOB) VALUES (@ROOT, @VFS, @DIR, @FILE, @PWD, @MC, @EPH, @CN, @MOB)") ){
              cmd.SetConnection(conn); cmd.SetTransaction(txn);
              VfsKind kind = VfsKind.DEFAULT;
              // On UWP the entry uses the UWP file kind; every other platform keeps the default
              // kind.
              if (PlatformSupport.CurrentPlatformKind == PlatformKind.UWP) { kind = VfsKind.UWP_FILE; }
              cmd.AddLongParam(@"ROOT", -1);
              cmd.AddLongParam(@"VFS", (int) kind);
              cmd.AddStringParam(@"DIR", dir);
              cmd.AddStringParam(@"FILE", P3Msgs.STARTUP_CONFIG_SAVE_FILENAME);
              cmd.AddStringParam(@"PWD", P3Msgs.USER_EFFECTIVE_PASSWORD_NONE);
              // The mutate count for this entry is set from UnixTime.Now() at insert time rather
              // than passed in.
              cmd.AddLongParam(@"MC", UnixTime.Now());
              // Both flag columns start set to 1 for this entry.
              cmd.AddLongParam(@"EPH", 1);
              cmd.AddLongParam(@"CN", 1);
              // Unlike the other writes, this OH_MOB value does not come from the stamp counter:
              // it is 1 when the platform supports conserving mobile data and 0 otherwise.
              if (PlatformSupport.SupportsConserveMobileData) { cmd.AddLongParam(@"MOB", 1); }
              else { cmd.AddLongParam(@"MOB", 0); }
              cmd.ExecuteNonQuery();
         }
    }
    /// <summary>
    /// Adds a row under a fresh root from NextFreeRoot and returns that root for later calls such
    /// as InsertRevision or FindById. The file name Grid is matched exactly and case-sensitively,
    /// and only that name takes root -1. The boolean arguments are stored as 1 or 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal long InsertEntry(DBConn conn, DBTxn txn, string file, string dir, string password, long mutateCount, VfsKind kind, bool ephemeral, bool considerDeletion) { bool isGrid = @"Grid".Equals(file, StringComparison.Ordinal); long root = NextFreeRoot(conn, txn, isGrid);
         using (DBCmd cmd = _db.MakeDBCmd(@"INSERT INTO OUTPUT_HANDLES
              (OH_ROOT
                 , OH_VFS_KIND
                 , OH_DIR
                 , OH_FILE
                 , OH_PASSWORD
                 , OH_MUTATE_CNT
                 , OH_EPHEMERAL
                 , OH_CONSIDER_DELETION
                 , OH_MOB)
             VALUES
               (@ROOT
                 , @VFS
                 , @DIR
                 , @FILE
                 , @PWD
                 , @MC
                 , @EPH
                 , @CN
                 , @MOB)") ){
           cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam(@"ROOT", root); cmd.AddLongParam(@"VFS", (int) kind);
           cmd.AddStringParam(@"DIR", dir); cmd.AddStringParam(@"FILE", file); cmd.AddStringParam(@"PWD", password);
           cmd.AddLongParam(@"MC", mutateCount);
            cmd.AddLongParam(@"EPH", ephemeral ? 1 : 0);
            cmd.AddLongParam(@"CN", considerDeletion ? 1 : 0);
           // The stamp is taken inside the command, so a failed insert still uses up a sequence
           // value.
           long mob = NextSequence();
           cmd.AddLongParam(@"MOB", mob);
           cmd.ExecuteNonQuery(); return root;
         }
    }
    /// <summary>
    /// Changes the directory and mutate count of the row with the given root and restamps it. The
    /// stamp is taken before the command is built, so it is spent even when no row has that root.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void InsertRevision(DBConn conn, DBTxn txn, long root, string dir, long mutateCount) { long mob = NextSequence();
         using (DBCmd cmd = _db.MakeDBCmd(@"UPDATE OUTPUT_HANDLES SET OH_DIR = @DIR, OH_MUTATE_CNT = @MC, OH_MOB = @MOB WHERE OH_ROOT = @ROOT") ){
                cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam(@"ROOT", root); cmd.AddStringParam(@"DIR", dir);
                cmd.AddLongParam(@"MC", mutateCount); cmd.AddLongParam(@"MOB", mob);
                cmd.ExecuteNonQuery();
         }
    }
    /// <summary>
    /// Replaces only the password column and restamps the row; as with the other updates, an
    /// unknown root changes nothing but still advances the counter.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void UpdatePassword(DBConn conn, DBTxn txn, long root, string password) { long mob = NextSequence();
         using (DBCmd cmd = _db.MakeDBCmd(@"UPDATE OUTPUT_HANDLES SET OH_PASSWORD = @PWD, OH_MOB = @MOB WHERE OH_ROOT = @ROOT") ){ cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam(@"ROOT", root); cmd.AddStringParam(@"PWD", password); cmd.AddLongParam(@"MOB", mob); cmd.ExecuteNonQuery(); }
    }
    /// <summary>
    /// Updates an existing row rather than inserting one: it sets OH_CONSIDER_DELETION to 1 or 0
    /// and restamps that row.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void InsertFlag(DBConn conn, DBTxn txn, long root, bool considerDeletion) { long mob = NextSequence();
         using (DBCmd cmd = _db.MakeDBCmd(@"UPDATE OUTPUT_HANDLES SET OH_CONSIDER_DELETION = @CN, OH_MOB = @MOB WHERE OH_ROOT = @ROOT") ){ cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam(@"ROOT", root); cmd.AddLongParam(@"CN", considerDeletion ? 1 : 0); cmd.AddLongParam(@"MOB", mob); cmd.ExecuteNonQuery(); }
    }
    /// <summary>
    /// Also an update, not an insert: it sets OH_EPHEMERAL to 1 or 0 and restamps the row.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void InsertSetting(DBConn conn, DBTxn txn, long root, bool ephemeral) { long mob = NextSequence();
         using (DBCmd cmd = _db.MakeDBCmd(@"UPDATE OUTPUT_HANDLES SET OH_EPHEMERAL = @EPH, OH_MOB = @MOB WHERE OH_ROOT = @ROOT") ){ cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.AddLongParam(@"ROOT", root); cmd.AddLongParam(@"EPH", ephemeral ? 1 : 0); cmd.AddLongParam(@"MOB", mob); cmd.ExecuteNonQuery(); }
    }
    /// <summary>
    /// Looks up a row by OH_DIR and returns the first one the reader yields, or null if none
    /// matches; a null dir throws before any query runs. Columns map in order to Id, Kind, Path,
    /// Owner, Hash, MutateCount, IsDirectory, IsReadOnly and Modified, so Owner holds the file name
    /// and Hash holds the password.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal VfsEntry FindByName(DBConn conn, DBTxn txn, string dir) { if (dir == null) { throw new ArgumentException(@"Requires the dir argument"); }
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT OH_ROOT, OH_VFS_KIND, OH_DIR, OH_FILE, OH_PASSWORD,
                                         OH_MUTATE_CNT, OH_EPHEMERAL, OH_CONSIDER_DELETION,
                                         OH_MOB
                                    FROM OUTPUT_HANDLES WHERE OH_DIR = @DIR") ){
             cmd.SetConnection(conn); cmd.SetTransaction(txn);
             cmd.AddStringParam(@"DIR", dir);
             // The flag columns count as true only when they hold exactly 1; any other value reads
             // as false.
             using (DbDataReader reader = cmd.ExecuteReader()){ if(reader.Read()){ return(new VfsEntry { Id = reader.GetInt64(0), Kind = (VfsKind) reader.GetInt32(1),
             Path = reader.GetString(2), Owner = reader.GetString(3), Hash = reader.GetString(4),          MutateCount = reader.GetInt64(5), IsDirectory = reader.GetInt32(6) == 1, IsReadOnly = reader.GetInt32(7) == 1, Modified = reader.GetInt64(8) } ); }}}
         return null;
    }
    /// <summary>
    /// Accepts only negative roots, matching what InsertEntry and InsertRepoRoot write; zero or a
    /// positive root throws before the query. Returns null when no row has that root.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal VfsEntry FindById(DBConn conn, DBTxn txn, long root) { if (root >= 0) { throw new ArgumentException(@"Requires a negative root " + root.ToString()); }
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT OH_ROOT, OH_VFS_KIND, OH_DIR, OH_FILE, OH_PASSWORD,
                                         OH_MUTATE_CNT, OH_EPHEMERAL, OH_CONSIDER_DELETION,
                                         OH_MOB
                                    FROM OUTPUT_HANDLES WHERE OH_ROOT = @ROOT") ){
              cmd.SetConnection(conn); cmd.SetTransaction(txn);
              cmd.AddLongParam(@"ROOT", root);
              using (DbDataReader reader = cmd.ExecuteReader()){ if(reader.Read()){ return(new VfsEntry { Id = reader.GetInt64(0), Kind = (VfsKind) reader.GetInt32(1),
             Path = reader.GetString(2), Owner = reader.GetString(3), Hash = reader.GetString(4),
               MutateCount = reader.GetInt64(5),  IsDirectory = reader.GetInt32(6) == 1, IsReadOnly = reader.GetInt32(7) == 1, Modified = reader.GetInt64(8) } ); }}}
         return null;
    }
    /// <summary>
    /// Returns every row with a negative root, most negative first, so the -1 entry comes last; an
    /// empty table gives an empty list rather than null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal List<VfsEntry> ListAll(DBConn conn, DBTxn txn) { List<VfsEntry> entries = new List<VfsEntry>();
         using (DBCmd cmd = _db.MakeDBCmd(@"SELECT OH_ROOT, OH_VFS_KIND, OH_DIR, OH_FILE, OH_PASSWORD,
                                         OH_MUTATE_CNT, OH_EPHEMERAL, OH_CONSIDER_DELETION,
                                         OH_MOB
                                    FROM OUTPUT_HANDLES WHERE OH_ROOT < 0  ORDER BY OH_ROOT") ){
          cmd.SetConnection(conn); cmd.SetTransaction(txn);
          using (DbDataReader reader = cmd.ExecuteReader()){ while (reader.Read()){ VfsEntry entry = new VfsEntry();
          entry.Id = reader.GetInt64(0); entry.Kind = (VfsKind) reader.GetInt32(1);
          entry.Path = reader.GetString(2); entry.Owner = reader.GetString(3);  entry.Hash = reader.GetString(4);
          entry.MutateCount = reader.GetInt64(5); entry.IsDirectory = reader.GetInt32(6) == 1; entry.IsReadOnly = reader.GetInt32(7) == 1;
          entry.Modified = reader.GetInt64(8); entries.Add(entry); }}}
        return entries;
    }
    /// <summary>
    /// Reports the last stamp handed out without advancing the counter; a counter at 3 reports 2.
    /// </summary>
    internal long ReadSequence() { return(Interlocked.Read(ref _sequence) - 1); }
}

/*
 * Database access classes built on DBInterface, plus plain data-holder classes. Each store method
 * builds a command with MakeDBCmd, attaches the caller's connection and transaction, binds
 * parameters and runs it. That lets several calls share one caller-controlled transaction; nothing
 * here commits or rolls back. SequencedLinkStore hands out ids from an in-memory counter, and its
 * InsertRecord, InsertLink and UpdateLink calls then record a key with the current Unix time
 * through WriteLink, which runs a second command only when the first affects no rows.
 * SchemaManager resets the schema and reads or writes its version, RevisionStore keeps one
 * revision number per user id with the same two-command fallback, and the remaining classes only
 * carry fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlTypes;
using System.Data.Common;
using syrinex;
using syrinex.database.dbinternaldb;
using syrinex.orm.dbinterface;
using syrinex.vfs;

/// <summary>
/// Every public method takes the caller's connection and transaction, so a sequence such as
/// InsertRecord followed by FindRecordId sees the same uncommitted state.
/// </summary>
internal class SequencedLinkStore {
  private DBInterface _db;
  /// <summary>
  /// Holds the next id to hand out, not the last one used; it lives only in memory and starts from
  /// the constructor's firstId.
  /// </summary>
  private long _nextId;

  public SequencedLinkStore(DBInterface db, long firstId)
  {
    _db = db;
    _nextId = firstId;
  }

  /// <summary>
  /// Interlocked.Increment returns the value after incrementing, so subtracting one yields the
  /// value before it. With firstId 5, the first call returns 5 and leaves 6 stored. Concurrent
  /// callers each get a distinct id.
  /// </summary>
  private long NextId()
  {
    return Interlocked.Increment(ref _nextId) - 1;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void Purge(DBConn connection, DBTxn transaction)
  {
    // Binds no parameters, and the affected-row count is discarded.
    using (DBCmd cmd = _db.MakeDBCmd(Module.u<string>(1622213317))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.ExecuteNonQuery();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public long InsertRecord(DBConn connection, DBTxn transaction, SummaryRecord entry)
  {
    // The id is taken before the command runs, is bound as its first parameter and is the value
    // returned to the caller.
    long id = NextId();
    using (DBCmd cmd = _db.MakeDBCmd(Module.z<string>(1012092374)))
    {
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.ab<string>(2027503287), id);
      cmd.AddLongParam(Module.z<string>(1759103837), entry.Total);
      cmd.AddLongParam(Module.r<string>(-1494323410), entry.Modified);
      cmd.AddLongParam(Module.q<string>(1275103456), entry.Revision);
      cmd.AddStringParam(Module.ac<string>(168497687), entry.Name);
      cmd.ExecuteNonQuery();
    }
    // Runs after the insert inside the same transaction, keyed by entry.Total and stamped with the
    // current Unix time, so a failure here surfaces from InsertRecord.
    WriteLink(connection, transaction, entry.Total, UnixTime.Now());
    return id;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public long FindRecordId(DBConn connection, DBTxn transaction, long key, long value)
  {
    // -2 is the result when ExecuteScalar gives null, so callers must check for it rather than
    // treat it as an id.
    long result = -2;
    using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(1913239938))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.aa<string>(-1131607390), key);
      cmd.AddLongParam(Module.ac<string>(763002236), value);
      var scalar = cmd.ExecuteScalar();
      if (scalar != null) {
        result = Convert.ToInt64(scalar);
      }
      return result;
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void InsertLink(DBConn connection, DBTxn transaction, SummaryRecord entry)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.ab<string>(570340137))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      // Unlike InsertRecord, this passes entry.Stamp as the first value instead of a freshly
      // generated id, and returns nothing.
      cmd.AddLongParam(Module.q<string>(-2047299782), entry.Stamp);
      cmd.AddLongParam(Module.ac<string>(-1634202991), entry.Total);
      cmd.AddLongParam(Module.ab<string>(513975280), entry.Modified);
      cmd.AddLongParam(Module.t<string>(1812289609), entry.Revision);
      cmd.AddStringParam(Module.u<string>(1296026832), entry.Name);
      cmd.ExecuteNonQuery();
      // Runs while the insert command is still undisposed, but on the same connection and
      // transaction, after the insert has completed.
      WriteLink(connection, transaction, entry.Total, UnixTime.Now());
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public long CountRecords(DBConn connection, DBTxn transaction)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.r<string>(1336419241))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      // Convert.ToInt64 turns a null scalar into 0, so an empty result reads as zero.
      return Convert.ToInt64(cmd.ExecuteScalar());
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void DeleteRecord(DBConn connection, DBTxn transaction, long key)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.t<string>(453437352))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      // Only the key is bound, and no WriteLink follows, unlike the insert and update paths.
      cmd.AddLongParam(Module.ac<string>(-1634202991), key);
      cmd.ExecuteNonQuery();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void UpdateLink(DBConn connection, DBTxn transaction, long key, long value)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.ae<string>(29800163))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.ac<string>(-1634202991), key);
      cmd.AddLongParam(Module.r<string>(-1494323410), value);
      cmd.ExecuteNonQuery();
      // Stamps the same key with the current time, not with the value just written.
      WriteLink(connection, transaction, key, UnixTime.Now());
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public CachedRecord[] LoadRecords(DBConn connection, DBTxn transaction, long key)
  {
    // Rows are gathered in reader order; no rows gives an empty array, never null.
    var records = new List<CachedRecord>();
    using (DBCmd cmd = _db.MakeDBCmd(Module.u<string>(-628447304))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.q<string>(-821300588), key);
      using (var reader = cmd.ExecuteReader()) {
        while (reader.Read()) {
          var record = new CachedRecord();
          // Columns are read by position: 0 as Int64, 1 as Int32, 2 as string. The query's select
          // list must keep this order and these types, or the typed getters throw.
          record.Expiry = reader.GetInt64(0);
          record.Attempts = reader.GetInt32(1);
          record.Label = reader.GetString(2);
          records.Add(record);
        }
      }
      return records.ToArray();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal void RemoveLinks(DBConn connection, DBTxn transaction, long key, long value)
  {
    // Two commands run in sequence with the same key and value in one transaction; if the second
    // throws, the first is undone only when the caller rolls back.
    using (DBCmd cmd = _db.MakeDBCmd(Module.ae<string>(-315650211))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.v<string>(-110909466), key);
      cmd.AddLongParam(Module.r<string>(1532323929), value);
      cmd.ExecuteNonQuery();
    }
    using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(1582432998)))
    {
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.q<string>(1867821998), key);
      cmd.AddLongParam(Module.ab<string>(1223104623), value);
      cmd.ExecuteNonQuery();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  private void WriteLink(DBConn connection, DBTxn transaction, long key, long value)
  {
    // A two-step write: the first command runs, and only when it reports zero affected rows does
    // the second run with the same key and value.
    bool updated = false;
    using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(1971928279))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.z<string>(1759103837), key);
      cmd.AddLongParam(Module.ac<string>(1625929611), value);
      // Any nonzero count, including more than one row, counts as done and skips the second
      // command.
      updated = cmd.ExecuteNonQuery() != 0;
    }
    if (!updated) {
      using (DBCmd cmd = _db.MakeDBCmd(Module.r<string>(503706261))){
        cmd.SetConnection(connection);
        cmd.SetTransaction(transaction);
        cmd.AddLongParam(Module.u<string>(6744206), key);
        cmd.AddLongParam(Module.v<string>(-216708438), value);
        cmd.ExecuteNonQuery();
      }
    }
  }

  /// <summary>
  /// Lets callers supply their own value, whereas the other methods here pass UnixTime.Now().
  /// </summary>
  public void StoreLink(DBConn connection, DBTxn transaction, long key, long value)
  {
    WriteLink(connection, transaction, key, value);
  }
}

internal class SchemaManager {
  /// <summary>
  /// Resolved once when the type initialises and shared by every SchemaManager instance.
  /// </summary>
  internal static readonly string ResetSql = Module.ad<string>(322890472);
  private DBInterface _db;

  public SchemaManager(DBInterface db)
  {
    _db = db;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void ResetSchema(DBConn connection, DBTxn transaction)
  {
    // The reset runs before the version write, so the stored version ends up as
    // DatabaseStore.SchemaVersion only if both commands succeed in the caller's transaction.
    using (DBCmd cmd = _db.MakeDBCmd(ResetSql)){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.ExecuteNonQuery();
    }
    using (DBCmd cmd = _db.MakeDBCmd(Module.aa<string>(2093731850))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.u<string>(-246298027), DatabaseStore.SchemaVersion);
      cmd.ExecuteNonQuery();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal int ReadVersion(DBConn connection, DBTxn transaction)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.ae<string>(1619228673))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      using (var reader = cmd.ExecuteReader()) {
        if (reader.Read()) {
          // Only the first row's first column is read; any further rows are ignored.
          return reader.GetInt32(0);
        }
      }
    }
    // Reached only when the query returns no row; unlike RevisionStore.GetRevision, a missing
    // value is an error here, not a default.
    throw new InvalidOperationException(Module.q<string>(1710246749));
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal void SetVersion(DBConn connection, DBTxn transaction, int version)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.z<string>(745515399))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      // The int version is widened and bound through AddLongParam.
      cmd.AddLongParam(Module.ac<string>(36614154), version);
      cmd.ExecuteNonQuery();
    }
  }
}

/// <summary>
/// Same id counter pattern as SequencedLinkStore: NextId returns firstId on its first call and
/// increments from there.
/// </summary>
internal class RevisionStore {
  private DBInterface _db;
  private long _nextId;

  public RevisionStore(DBInterface db, long firstId)
  {
    _db = db;
    _nextId = firstId;
  }

  private long NextId()
  {
    return Interlocked.Increment(ref _nextId) - 1;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void Clear(DBConn connection, DBTxn transaction)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.ab<string>(-286337129))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.ExecuteNonQuery();
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public void Upsert(DBConn connection, DBTxn transaction, long userId, int revision)
  {
    // Same two-step write as SequencedLinkStore.WriteLink: the second command runs only when the
    // first affects no rows.
    bool updated = false;
    using (DBCmd cmd = _db.MakeDBCmd(Module.w<string>(108369089))){
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.aa<string>(-86305849), userId);
      cmd.AddLongParam(Module.ad<string>(-1726178853), revision);
      updated = cmd.ExecuteNonQuery() != 0;
    }
    if (!updated) {
      using (DBCmd cmd = _db.MakeDBCmd(Module.w<string>(290268986))){
        cmd.SetConnection(connection);
        cmd.SetTransaction(transaction);
        cmd.AddLongParam(Module.u<string>(212063781), userId);
        cmd.AddLongParam(Module.t<string>(1609911022), revision);
        cmd.ExecuteNonQuery();
      }
    }
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public int GetRevision(DBConn connection, DBTxn transaction, long userId)
  {
    using (DBCmd cmd = _db.MakeDBCmd(Module.q<string>(1359872567)))
    {
      cmd.SetConnection(connection);
      cmd.SetTransaction(transaction);
      cmd.AddLongParam(Module.ad<string>(-72174543), userId);
      using (var reader = cmd.ExecuteReader()) {
        if (reader.Read()) {
          return reader.GetInt32(0);
        }
      }
    }
    // No matching row gives 0, so callers cannot tell a missing user from one stored with revision
    // 0.
    return 0;
  }
}

internal class PageLinkRecord {
  public long Id;
  public string Name;
  public long ParentId;
  public long Position;
}

internal class TaskRecord {
  public long Id;
  public int Priority;
  public string Label;
}

internal class LoginRecord
{
  public string Username;
  public string Value;
}

internal class LayoutState {
  private long _sequenceNumber;
  private int _depth;
  private long _createdAt;
  private long _updatedAt;

  public long SequenceNumber { get { return _sequenceNumber; } set { _sequenceNumber = value; } }
  public int Depth { get { return _depth; } set { _depth = value; } }
  public long CreatedAt { get { return _createdAt; } set { _createdAt = value; } }
  public long UpdatedAt { get { return _updatedAt; } set { _updatedAt = value; } }
}

internal class PageSettings {
  private string _title;
  private string _path;
  private string _subtitle;
  private string _description;
  private long _size;
  private bool _isPublished;
  private string _language;
  private int _pageNumber;
  private int _sortOrder;

  public string Title { get { return _title; } set { _title = value; } }
  public string Path { get { return _path; } set { _path = value; } }
  public string Subtitle { get { return _subtitle; } set { _subtitle = value; } }
  public string Description { get { return _description; } set { _description = value; } }
  public long Size { get { return _size; } set { _size = value; } }
  public bool IsPublished { get { return _isPublished; } set { _isPublished = value; } }
  public string Language { get { return _language; } set { _language = value; } }
  public int PageNumber { get { return _pageNumber; } set { _pageNumber = value; } }
  public int SortOrder { get { return _sortOrder; } set { _sortOrder = value; } }
}

internal class ImportRecord {
  public long Id;
  public string Name;
  public string Value;
}

internal class ExportRecord {
  public string Name;
  public string Value;
  public long Amount;
}

internal class FileEntry {
  public long Id;
  public long RowVersion;
  public long ParentId;
  public string Name;
  public long ModifiedAt;
  public int Revision;
  public string Code;
  public long Position;
  /// <summary>
  /// VfsKind is shared with FileNode, which carries the same Id, ParentId, Name, ModifiedAt and
  /// Revision fields without RowVersion, Code or Position.
  /// </summary>
  public VfsKind Kind;
}

internal class QueryFilter {
  public long Offset;
  public int Limit;
  public int PageIndex;
  public long Keyword;
  public string SearchText;
  public long MinSize;
  public long MaxSize;
  public long CreatedAfter;
  public long CreatedBefore;
  public bool IncludeDeleted;
  /// <summary>
  /// Has no initializer, so it is null until a caller assigns a list.
  /// </summary>
  public List<int> CategoryIds;
  public bool SortDescending;
}

internal class FileNode {
  public long Id;
  public long ParentId;
  public string Name;
  public long ModifiedAt;
  public int Revision;
  public VfsKind Kind;
}

internal class PageSequence {
  public long PageId;
  public int Index;
  public long Sequence;
}

internal class UserGroup {
  public long Id;
  public string Token;
  public long ExpiresAt;
  public bool IsActive;
}

/*
 * Exposes virtual-file-system operations by wrapping each path-service call in a database
 * transaction. Every method except SetSyncSource and Flush opens one transaction through
 * DatabaseStore.RunInTransaction. It passes the connection and transaction it receives to a single
 * VfsPathService method, and query methods copy that method's result out through a captured local.
 * The constructor gives the path service the same transactional store, chunk buffer and database
 * that this class keeps, so both objects work on shared state. ListChanges requires the other
 * store to be a FileStoreRepository, and so does SetSyncSource.
 */
using syrinex.database.dbinternaldb;
using syrinex.orm.dbinterface;
using syrinex.vfs;
using System;
using System.Collections.Generic;

internal class FileStoreRepository : IVfsStore
{
	private TransactionalDbStore _transactionalStore;
	private ChunkBuffer _chunkBuffer;
	private DatabaseStore _database;
	private VfsPathService _pathService;
	
	/// <summary>
	/// The path service is built from the same three objects the repository stores, so its reads
	/// and writes reach the database that this class opens transactions on.
	/// </summary>
	public FileStoreRepository(TransactionalDbStore a, ChunkBuffer b, DatabaseStore e)
	{
		_transactionalStore = a;
		_chunkBuffer = b;
		_database = e;
		_pathService = new VfsPathService(a, b, e);
	}
	
	public void CreateFile(long a, string[] b, long e, VfsKind s)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.MakeDirectories(x, y, a, b, e, s);
		});
	}
	/// <summary>
	/// This calls the path service's MoveDirectory, with b as the source path, e as the destination
	/// path and s passed through, all inside one transaction.
	/// </summary>
	public void CopyFile(long a, string[] b, string[] e, long s)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.MoveDirectory(x, y, a, b, e, s);
		});
	}
	public void DeleteFile(long a, string[] b)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.DeleteDirectory(x, y, a, b);
		});
	}
	public void WriteFile(long a, string[] b, long e, VfsKind s, string x)
	{
		_database.RunInTransaction(delegate(DBConn y, DBTxn z)
		{
			_pathService.SetFile(y, z, a, b, e, s, x);
		});
	}
	public void MoveFile(long a, string[] b, string[] e, long s)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.MoveFile(x, y, a, b, e, s);
		});
	}
	/// <summary>
	/// This calls the path service's DeleteFile for path b, inside one transaction.
	/// </summary>
	public void DeleteFolder(long a, string[] b)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.DeleteFile(x, y, a, b);
		});
	}
	public void UploadChunks(long a, string[] b, CachedRecord[] e, string s, long x)
	{
		_database.RunInTransaction(delegate(DBConn y, DBTxn z)
		{
			_pathService.SetFileData(y, z, e, s, a, b, x);
		});
	}		
	
	/// <summary>
	/// The lambda writes its result into the captured local. The empty array is returned only if
	/// the delegate does not assign it, and the other array queries below follow the same pattern.
	/// </summary>
	public EntryRecord[] GetFiles(long a, string[] b)
	{
		EntryRecord[] fslist = Array.Empty<EntryRecord>();
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.ListFiles(x, y, a, b);
		});
		return fslist;
	}
	public EmptyRecord[] GetDirectories(long a, string[] b)
	{
		EmptyRecord[] fslist = Array.Empty<EmptyRecord>();
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.ListDirectories(x, y, a, b);
		});
		return fslist;
	}
	public CachedRecord[] GetFileInfos(long a, string[] b)
	{
		CachedRecord[] fslist = Array.Empty<CachedRecord>();
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.GetFileIndexes(x, y, a, b);
		});

		return fslist;
	}
	
	public void SetReadOnly(long a, string[] b, bool e, long s)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.SetMode(x, y, a, b, s, e);
		});
	}
	public EmptyRecord GetDirectory(long a, string[] b)
	{
		var kind = new EmptyRecord();
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			kind = _pathService.GetDirectory(x, y, a, b);
		});
		return kind;
	}
	public EntryRecord GetFile(long a, string[] b)
	{
		var kind = new EntryRecord();
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			kind = _pathService.GetFile(x, y, a, b);
		});
		return kind;
	}
	/// <summary>
	/// This calls the path service's RemoveAttribute with e. The method itself passes no new name
	/// or path.
	/// </summary>
	public void RenameFile(long a, string[] b, long e)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.RemoveAttribute(x, y, a, b, e);
		});
	}
	/// <summary>
	/// The local starts as null rather than a new record, so the caller gets null when the delegate
	/// does not assign it.
	/// </summary>
	public EntryRecord GetRootDirectory(long a)
	{
		EntryRecord kind = null;
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			kind = _pathService.GetFirstFile(x, y, a);
		});
		return kind;
	}
	public void UpdateAttributes(long a, string[] b, MetricsSnapshot[] e)
	{
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			_pathService.SetBlobs(x, y, a, b, e);
		});
	}
	public MetricsSnapshot[] GetFolderInfos(long a, string[] b)
	{
		MetricsSnapshot[] fslist = Array.Empty<MetricsSnapshot>();
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.GetBlobs(x, y, a, b);
		});
		return fslist;
	}

	/// <summary>
	/// The cast throws InvalidCastException when a is a different IVfsStore implementation. The
	/// result stays null if the delegate does not assign it.
	/// </summary>
	public List<FileEntry> ListChanges(IVfsStore a)
	{			
		List<FileEntry> fslist = null;
		
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.GetAllEntries(x, y, (FileStoreRepository) a);
		});
		return fslist;
	}
	public List<LinkRecord> GetPendingUploads()
	{
		List<LinkRecord> fslist = null;

		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.GetLinks(x, y);
		});
		return fslist;
	}
	public List<FolderNode> GetPendingDownloads()
	{			
		List<FolderNode> fslist = null;
		_database.RunInTransaction(delegate(DBConn x, DBTxn y)
		{
			fslist = _pathService.GetFolders(x, y);
		});
		return fslist;
	}
	
	/// <summary>
	/// This takes the other repository's database path and runs it as a script file against this
	/// database, outside any RunInTransaction call. A non-FileStoreRepository argument fails the
	/// cast.
	/// </summary>
	public void SetSyncSource(IVfsStore a)
	{
		var tableName = ((FileStoreRepository) a)._database.GetPath();
		_database.ExecuteScriptFile(tableName);
		
	}
	/// <summary>
	/// This only calls CreateTables on the database; nothing in the chunk buffer is touched here.
	/// </summary>
	public void Flush()
	{
		_database.CreateTables();
	}
}

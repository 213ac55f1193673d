/*
 * Keeps a virtual file system's storage on disk: a root folder whose paths come from
 * DataPathResolver, a settings store shared through DBPathIdFactoryExternal, an index database run
 * through SchemaMigrator, and one directory per segment holding numbered range database files. The
 * constructor repairs and upgrades what it finds before anything else runs. Readers then get
 * cached read-only stores from GetOrAddSegment. Writers drive one writable store per segment:
 * CreateSegment or CreateNextSegment first, then FinishSegment, ReleaseSegment or GetSegmentRange,
 * and last RollSegment or RemoveSegment. _storeLock guards both store maps, and _openedFileIdsLock
 * guards the opened-id lists; when both are held, _storeLock is taken first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Globalization;
using System.Collections.Generic;
using syrinex.orm;
using syrinex.database.dbinternaldb;
using syrinex.orm.dbinterface;
using syrinex.vfs;

internal class VfsStorage {
	private string _rootPath;

	private DBInterface _dbInterface;

	private DataPathResolver _pathResolver;

	private TransactionalDbStore _pathIdStore;

	private SchemaMigrator _migrator;

	/// <summary>
	/// Set on the first GetStoreVersion call, whichever source answers, so later calls never read
	/// storage again.
	/// </summary>
	private int? _cachedVersion;

	internal DataPathResolver PathResolver => _pathResolver;

	internal TransactionalDbStore PathIds => _pathIdStore;

	/// <summary>
	/// Keyed by segment id and file id joined into one string; entries are added here but never
	/// removed.
	/// </summary>
	private Dictionary<string, DatabaseStore> _readOnlyStores = new Dictionary<string, DatabaseStore>();

	/// <summary>
	/// One writable store per segment id. RollSegment and RemoveSegment leave a null value, which
	/// IsSegmentOpen treats as closed, so the id can be opened again.
	/// </summary>
	private Dictionary<long, DatabaseStore> _activeStores = new Dictionary<long, DatabaseStore>();

	private object _storeLock = new object();

	/// <summary>
	/// Segment id mapped to the file ids opened read-only for it, with no duplicates.
	/// </summary>
	private IDictionary<long, List<long>> _openedFileIds = new Dictionary<long, List<long>>();

	private object _openedFileIdsLock = new object();

	internal VfsStorage(DBInterface a, string b) {
		_rootPath = b;
		_dbInterface = a;
		_pathResolver = new DataPathResolver(b);
		string text = _pathResolver.GetSettingsPath();
		_pathIdStore = new TransactionalDbStore(text, a);
		// Registered before any segment store is built below; those stores also receive
		// _pathIdStore directly.
		DBPathIdFactoryExternal.SetStore(_pathIdStore);
		string text2 = _pathResolver.GetIndexPath();
		_migrator = new SchemaMigrator(text2, _pathResolver, _pathIdStore, a);
		// Segment -1 is created whenever its range file 0 is missing.
		if (!File.Exists(PathResolver.GetRangeFilePath(-1L, 0L))) {
			EnsureSegment(-1L);
		}
		int storedVersion = -1;
		_migrator.RunInTransaction(delegate(DBConn dbConn, DBTxn dbTxn) {
			storedVersion = _migrator.Folders.ReadVersion(dbConn, dbTxn);
		});
		foreach (long segmentId in _pathResolver.ListDirectoryIds()) {
			// Below stored version 5, each segment's data file is opened through StoreInitializer
			// and disposed again at once.
			if (storedVersion < 5) {
				StoreInitializer initializer = new StoreInitializer(PathResolver.GetSegmentDataPath(segmentId), a);
				initializer.Dispose();
			}
			string segmentFile = _pathResolver.GetSegmentFilePath(segmentId);
			string error;
			// A leftover segment working file is deleted at startup, and failure to delete it
			// stops construction.
			if (!TryDeleteFile(segmentFile, out error)) {
				throw new Exception(Module.r<string>(-1307744239) + segmentFile + Module.t<string>(-679397755) + error);
			}
			string indexFile = _pathResolver.GetSegmentIndexPath(segmentId);
			// A leftover index file takes the next range number: with range files 0, 1 and 2 it
			// becomes range 3. Last() throws if the segment has no range files.
			if (File.Exists(indexFile)) {
				RemoveJournalFiles(indexFile);
				long oldDataN = _pathResolver.ListFileIds(segmentId).Last();
				string newDataPath = _pathResolver.GetRangeFilePath(segmentId, oldDataN + 1);
				File.Move(indexFile, newDataPath);
				if (File.Exists(indexFile)) {
					throw new Exception(Module.ae<string>(-495511190) + segmentId.ToString());
				}
			}
			if (storedVersion < DatabaseStore.SchemaVersion) {
				int pageWidth = GetStoreVersion();
				foreach (long fileId in _pathResolver.ListFileIds(segmentId)) {
					using (DatabaseStore store = DatabaseStore.OpenReadWrite(segmentId, fileId, _pathResolver, _pathIdStore, a)) {
						store.UpgradeSchema(pageWidth);
					}
				}
			}
		}
		// The version is written only after every segment is processed, so if startup stops part
		// way the upgrades run again on the next start.
		if (storedVersion < DatabaseStore.SchemaVersion) {
			_migrator.RunInTransaction(StoreSchemaVersion);
		}
	}

	/// <summary>
	/// Opens the database read-write and runs one command, ignoring any error from it. It then
	/// deletes two companion files and throws if either is still there.
	/// </summary>
	private void RemoveJournalFiles(string a) {
		using (DBConn dBConn = _dbInterface.MakeDBConn(a, DBOpenMode.ReadWrite)) {
			dBConn.Open();
			try {
				using (DBCmd dBCmd = _dbInterface.MakeDBCmd(Module.aa<string>(-1555179801))) {
					try {
						dBCmd.SetConnection(dBConn);
						dBCmd.ExecuteScalar();
					} catch {
					}
				}
			} finally {
				dBConn.Close();
			}
		}
		File.Delete(a + Module.ac<string>(-1444200846));
		if (File.Exists(a + Module.ad<string>(1138295033))) {
			throw new Exception(Module.ad<string>(826600514) + a + Module.z<string>(1606587434));
		}
		File.Delete(a + Module.v<string>(-1680486184));
		if (File.Exists(a + Module.ab<string>(1046994473))) {
			throw new Exception(Module.ae<string>(-293753900) + a + Module.q<string>(615538088));
		}
	}

	/// <summary>
	/// Tries the settings Version first, if nonzero. Next it parses a session value with
	/// NumberStyles.None, so "12" gives 12 but "-3" or " 12" fail. If both fail it uses 1.
	/// </summary>
	private int GetStoreVersion() {
		if (_cachedVersion.HasValue) {
			return _cachedVersion.Value;
		}
		DbBackedSettings settings = new DbBackedSettings(this);
		int result = settings.Version;
		if (result != 0) {
			_cachedVersion = new int?(result);
			return result;
		}
		string text = null;
		_migrator.RunInTransaction(delegate(DBConn dbConn, DBTxn dbTxn) {
			text = _migrator.Sessions.GetValue(dbConn, dbTxn, Module.ae<string>(-1534797174));
		});
		if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out result)) {
			_cachedVersion = new int?(result);
			return result;
		}
		_cachedVersion = 1;
		return 1;
	}

	internal long InsertEntry(string a, string b, string e, long s, VfsKind x, bool y, bool z) {
		long newId = 0L;
		_migrator.RunInTransaction(delegate(DBConn dbConn, DBTxn dbTxn) {
			// EnsureSegment runs inside the same transaction delegate, right after the new id is
			// issued.
			newId = _migrator.Histories.InsertEntry(dbConn, dbTxn, a, b, e, s, x, y, z);
			EnsureSegment(newId);
		});
		return newId;
	}

	/// <summary>
	/// Scans the segment directory for known names, or creates the directory. It deletes a stale
	/// working file, then creates any missing data file or first range. The data file is built
	/// under a temporary name and then moved, so the final path only appears once it is
	/// initialised.
	/// </summary>
	private void EnsureSegment(long a) {
		bool hasStaleSegmentFile = false;
		bool hasDataFile = false;
		bool hasFirstRange = false;
		string segmentDir = PathResolver.GetSegmentPath(a);
		if (Directory.Exists(segmentDir)) {
			DirectoryInfo directoryInfo = new DirectoryInfo(segmentDir);
			FileInfo[] files = directoryInfo.GetFiles();
			foreach (FileInfo fileInfo in files) {
				string name = fileInfo.Name;
				if (name == Module.z<string>(-1419739161) || name == Module.t<string>(-1761150557)) {
					hasStaleSegmentFile = true;
				} else if (name == Module.q<string>(1292922260)) {
					hasFirstRange = true;
				} else if (name == Module.ad<string>(-1599379576)) {
					hasDataFile = true;
				}
			}
		} else {
			Directory.CreateDirectory(segmentDir);
		}
		string segmentFile = _pathResolver.GetSegmentFilePath(a);
		if (hasStaleSegmentFile && !TryDeleteFile(segmentFile, out string error)) {
			throw new Exception(Module.ac<string>(-777023581) + segmentFile + Module.z<string>(-1008343515) + error);
		}
		if (!hasDataFile) {
			string path = Path.Combine(segmentDir, Module.ab<string>(-1682570035));
			using (StoreInitializer initializer = new StoreInitializer(path, _dbInterface)) {
			}
			string dataPath = _pathResolver.GetSegmentDataPath(a);
			File.Move(path, dataPath);
		}
		if (!hasFirstRange) {
			using (DatabaseStore store = DatabaseStore.CreateStore(a, _pathResolver, _pathIdStore, _dbInterface)) {
			}
			string data0Path = _pathResolver.GetRangeFilePath(a, 0L);
			// CreateStore leaves its file at the segment working path; renaming it makes range 0.
			File.Move(segmentFile, data0Path);
		}
	}

	/// <summary>
	/// Callers hold _storeLock, which guards _activeStores.
	/// </summary>
	private bool IsSegmentOpen(long a) {
		if (!_activeStores.TryGetValue(a, out DatabaseStore value)) {
			return false;
		}
		return value != null;
	}

	internal SchemaMigrator GetTransactionRunner()
	{
		return _migrator;
	}

	/// <summary>
	/// Deletes the file index from the disk (log-out): the folder its settings, index and segment databases live in.
	/// </summary>
	internal void deleteDBFile() {
		Directory.Delete(_rootPath, true);
	}

	internal DatabaseStore GetOrAddSegment(long a, long b) {
		// Both ids use the same format string, so each pair maps to one cached store, and repeat
		// calls return the same instance.
		string key = a.ToString(Module.ac<string>(1604851582)) + Module.q<string>(-1381715970) + b.ToString(Module.ac<string>(1604851582));
		lock (_storeLock)
		{
			if (!_readOnlyStores.ContainsKey(key))
			{
				_readOnlyStores[key] = DatabaseStore.OpenReadOnly(a, b, _pathResolver, _pathIdStore, _dbInterface);
			}
			// Recorded on cache hits too. This takes _openedFileIdsLock while _storeLock is held.
			RecordOpenedFileId(a, b);
			return _readOnlyStores[key];
		}
	}

	/// <summary>
	/// Returns the stored list itself, so later additions show up in it; an unknown segment gets a
	/// fresh empty list.
	/// </summary>
	internal List<long> GetOpenedFileIds(long a) {
		List<long> value = null;
		lock (_openedFileIdsLock) {
			if (_openedFileIds.TryGetValue(a, out value)) {
				return value;
			}
			return new List<long>();
		}
	}

	private void RecordOpenedFileId(long a, long b) {
		lock (_openedFileIdsLock) {
			if (_openedFileIds.ContainsKey(a)) {
				if (!_openedFileIds[a].Contains(b)) {
					_openedFileIds[a].Add(b);
				}
			} else {
				_openedFileIds.Add(a, new List<long> {
				b
			});
			}
		}
	}

	internal DatabaseStore CreateSegment(long a) {
		lock (_storeLock) {
			// A segment can have only one writable store at a time.
			if (IsSegmentOpen(a)) {
				throw new Exception(Module.ab<string>(-50508198) + a.ToString());
			}
			DatabaseStore store = DatabaseStore.CreateStore(a, _pathResolver, _pathIdStore, _dbInterface);
			_activeStores[a] = store;
			return store;
		}
	}

	internal DatabaseStore CreateNextSegment(long a) {
		lock (_storeLock) {
			if (IsSegmentOpen(a)) {
				throw new Exception(Module.w<string>(-801340004) + a.ToString());
			}
			// Opens a copy of the highest range file: with ranges 0 to 4, range 4 is copied.
			long dataN = _pathResolver.ListFileIds(a).Last();
			DatabaseStore store = DatabaseStore.OpenCopy(a, dataN, _pathResolver, _pathIdStore, _dbInterface);
			_activeStores[a] = store;
			return store;
		}
	}

	internal void FinishSegment(long a) {
		lock (_storeLock) {
			if (!IsSegmentOpen(a)) {
				throw new Exception(Module.aa<string>(1849512567) + a.ToString());
			}
			// FinishSegment and ReleaseSegment only suspend or resume the open store; both throw
			// if none is open.
			_activeStores[a].Suspend();
		}
	}

	internal void ReleaseSegment(long a) {
		lock (_storeLock) {
			if (!IsSegmentOpen(a)) {
				throw new Exception(Module.v<string>(-41261543) + a.ToString());
			}
			_activeStores[a].Resume();
		}
	}

	internal long RollSegment(long a) {
		lock (_storeLock) {
			if (!IsSegmentOpen(a)) {
				throw new Exception(Module.u<string>(-276874059) + a.ToString());
			}
			DatabaseStore store = _activeStores[a];
			string path = store.GetPath();
			store.Dispose();
			_activeStores[a] = null;
			// The working file is closed and then renamed one past the last range: if the last is
			// 4, it becomes 5, and 5 is returned.
			long nextFileId = _pathResolver.GetLastFileId(a) + 1;
			string newPath = _pathResolver.GetRangeFilePath(a, nextFileId);
			File.Move(path, newPath);
			return nextFileId;
		}
	}

	internal void RemoveSegment(long a) {
		lock (_storeLock) {
			if (!IsSegmentOpen(a)) {
				throw new Exception(Module.ad<string>(121838657) + a.ToString());
			}
			DatabaseStore store = _activeStores[a];
			string path = store.GetPath();
			store.Dispose();
			_activeStores[a] = null;
			// RemoveSegment discards the working file instead of keeping it as a range.
			if (!TryDeleteFile(path, out string error)) {
				throw new Exception(Module.ab<string>(1256861991) + path + Module.ad<string>(-730919988) + error);
			}
		}
	}

	internal ValueTuple<int, int> GetSegmentRange(long a, long b) {
		int start = 0;
		int end = 0;
		lock (_storeLock) {
			if (!IsSegmentOpen(a)) {
				throw new Exception(Module.z<string>(-1521383934) + a.ToString());
			}
			string text = PathResolver.GetRangeFilePath(a, b);
			DatabaseStore target = _activeStores[a];
			// Runs the range file as a script against the active store, then reads two counts in
			// one transaction.
			target.ExecuteScriptFile(text);
			try {
				target.RunInTransaction(delegate(DBConn dbConn, DBTxn dbTxn) {
					start = target.Blobs.ClearAll(dbConn, dbTxn);
					end = target.Pages.ExecuteRawCommand(dbConn, dbTxn);
				});
			} finally {
				// In finally, so tables are recreated even when the transaction throws.
				target.CreateTables();
			}
		}

		return new ValueTuple<int, int>(start, end);
	}

	/// <summary>
	/// Deletes the file, then a companion file. It fails with a message if either still exists. A
	/// file that was already missing counts as deleted, since File.Delete does not throw for it.
	/// </summary>
	private bool TryDeleteFile(string a, out string b) {
		File.Delete(a);
		if (File.Exists(a)) {
			b = Module.z<string>(-1899195018);
			return false;
		}
		File.Delete(a + Module.ae<string>(-814864323));
		if (File.Exists(a + Module.r<string>(221827856))) {
			b = Module.u<string>(1454640703) + a + Module.ac<string>(-133666274);
			return false;
		}
		b = null;
		return true;
	}

	private void StoreSchemaVersion(DBConn a, DBTxn b) {
		_migrator.Folders.SetVersion(a, b, DatabaseStore.SchemaVersion);
	}
}

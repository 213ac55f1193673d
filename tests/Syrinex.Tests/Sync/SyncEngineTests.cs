using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using syrinex.ui;
using syrinex.ui.helper;
using syrinex.vfs;
using Syrinex.Tests.Ui;
using Xunit;

namespace Syrinex.Tests.Sync
{
    [Collection("Shell")]
    public class SyncEngineTests
    {
        /// <summary>
        /// What the watcher and the scanner hand the store, one line a call. The program's store (FileStoreRepository,
        /// VfsPathService) takes these into the repository's segment database, whose path ids come from the file
        /// index's allocator (TransactionalDbStore, IdAllocator: hidden SQL), so that is where a run here stops.
        /// </summary>
        private sealed class HandedStore : IVfsStore
        {
            public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
            public EntryRecord Known;

            private void Add(string call) => Calls.Add(call);
            private static string P(string[] path) => string.Join("/", path);

            public string Next(string start)
            {
                while (Calls.TryTake(out string call, TimeSpan.FromSeconds(10)))
                    if (call.StartsWith(start, StringComparison.Ordinal)) return call;
                return "none: " + start;
            }

            public void CreateFile(long a, string[] b, long e, VfsKind s) => Add($"CreateFile {a} {P(b)} {s}");
            public void CopyFile(long a, string[] b, string[] e, long s) => Add($"CopyFile {a} {P(b)} {P(e)}");
            public void DeleteFile(long a, string[] b) => Add($"DeleteFile {a} {P(b)}");
            public void WriteFile(long a, string[] b, long e, VfsKind s, string x) => Add($"WriteFile {a} {P(b)} {s} {x}");
            public void MoveFile(long a, string[] b, string[] e, long s) => Add($"MoveFile {a} {P(b)} {P(e)}");
            public void DeleteFolder(long a, string[] b) => Add($"DeleteFolder {a} {P(b)}");
            public void UploadChunks(long a, string[] b, CachedRecord[] e, string s, long x) =>
                Add($"UploadChunks {a} {P(b)} [{string.Join(" ", (e ?? new CachedRecord[0]).Select(c => $"{c.Expiry}+{c.Attempts}:{c.Label}{(c.IsActive ? "!" : "")}"))}] {s} {x}");
            public CachedRecord[] GetFileInfos(long a, string[] b) => new CachedRecord[0];
            public void SetReadOnly(long a, string[] b, bool e, long s) => Add($"SetReadOnly {a} {P(b)} {e}");
            public EmptyRecord GetDirectory(long a, string[] b) => null;
            public EntryRecord GetFile(long a, string[] b) => Known;
            public void RenameFile(long a, string[] b, long e) => Add($"RenameFile {a} {P(b)} {e}");
            public EntryRecord GetRootDirectory(long a) => null;
        }

        private static string Hex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("x2")));

        [Fact]
        public void A_file_dropped_into_a_repository_folder_is_seen_by_the_watcher_and_handed_to_the_store()
        {
            var root = TestEnvironment.NewTempDirectory("repo");
            var store = new HandedStore { Known = new EntryRecord() };
            new DirectoryScanJob(-3, new DirectoryInfo(root), store).Shutdown();

            // Each step waits for the store call before the next, as the watcher reads the entry when its event comes.
            File.WriteAllText(Path.Combine(root, "notes.txt"), "hello");
            Assert.Equal("WriteFile -3 notes.txt DEFAULT " + VfsDefaultFileImpl.encodedText, store.Next("WriteFile"));
            Assert.Equal("SetReadOnly -3 notes.txt False", store.Next("SetReadOnly"));
            Directory.CreateDirectory(Path.Combine(root, "docs"));
            Assert.Equal("CreateFile -3 docs DEFAULT", store.Next("CreateFile"));
            File.Move(Path.Combine(root, "notes.txt"), Path.Combine(root, "renamed.txt"));
            Assert.Equal("MoveFile -3 notes.txt renamed.txt", store.Next("MoveFile"));
            // A deleted entry is gone from the disk: the store's knowledge of the file decides its kind.
            File.Delete(Path.Combine(root, "renamed.txt"));
            Assert.Equal("DeleteFolder -3 renamed.txt", store.Next("DeleteFolder"));

            // An entry already gone when its created or renamed event is handled is dropped, not read.
            var watcher = new DirectoryWatcher(-3, new DirectoryInfo(root), store);
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            typeof(DirectoryWatcher).GetMethod("OnCreated", flags).Invoke(watcher, new object[] { null, new FileSystemEventArgs(WatcherChangeTypes.Created, root, "gone.txt") });
            typeof(DirectoryWatcher).GetMethod("OnRenamed", flags).Invoke(watcher, new object[] { null, new RenamedEventArgs(WatcherChangeTypes.Renamed, root, "gone2.txt", "gone.txt") });
        }

        [Fact]
        public void A_scan_records_the_folder_tree_and_a_file_whose_size_changed_is_hashed_again_in_1_MiB_chunks()
        {
            var root = TestEnvironment.NewTempDirectory("repo");
            Directory.CreateDirectory(Path.Combine(root, "docs"));
            File.WriteAllText(Path.Combine(root, "docs", "new.txt"), "new");
            var data = Enumerable.Range(0, 1048576 + 10).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(root, "data.bin"), data);
            var target = new HandedStore();
            // The last range knows data.bin at 5 bytes, and docs/new.txt too.
            var lastRange = new HandedStore { Known = new EntryRecord { Label = "old", Timestamp = 5 } };
            var folder = new VfsDefaultFolderImpl(-3, new DirectoryInfo(root));

            var scanner = new FolderScanner(-3, target, lastRange, false);
            scanner.ScanFolder(folder, new string[0], new System.Collections.Generic.List<IDisposable>());
            new ChunkRepairer(-3, target, new SyncWorker(), scanner, false).RepairFiles(folder);

            var calls = target.Calls.ToArray();
            Assert.Contains("CreateFile -3 docs DEFAULT", calls);
            Assert.Contains("SetReadOnly -3 docs True", calls);
            Assert.Contains("WriteFile -3 data.bin DEFAULT ", calls);
            Assert.Contains("RenameFile -3 data.bin 1048586", calls);
            Assert.Contains("RenameFile -3 docs/new.txt 3", calls);
            // What the last range held is carried over, then both known files differ in size and are hashed again.
            Assert.Contains("UploadChunks -3 data.bin [] old 5", calls);
            byte[] first = SHA256.HashData(data.AsSpan(0, 1048576)), second = SHA256.HashData(data.AsSpan(1048576));
            string whole = Hex(SHA256.HashData(first.Concat(second).ToArray()));
            Assert.Equal($"UploadChunks -3 data.bin [0+1048576:{Hex(first)} 1048576+10:{Hex(second)}!] {whole} 1048586", calls[^2]);
            Assert.Equal($"UploadChunks -3 docs/new.txt [0+3:{Hex(SHA256.HashData(Encoding.UTF8.GetBytes("new")))}!] " +
                Hex(SHA256.HashData(SHA256.HashData(Encoding.UTF8.GetBytes("new")))) + " 3", calls[^1]);
        }

        private static CachedRecord Chunk(long offset, string text) =>
            new CachedRecord { Expiry = offset, Attempts = text.Length, Label = Hex(SHA256.HashData(Encoding.UTF8.GetBytes(text))) };

        [Fact]
        public void A_changed_file_is_queued_for_upload_and_the_transfer_progress_reaches_the_file_page()
        {
            var folder = TestEnvironment.NewTempDirectory("upload");
            File.WriteAllText(Path.Combine(folder, "data.bin"), "aaaabbbbcccc");
            var chunks = new[] { Chunk(0, "aaaa"), Chunk(4, "bbbb"), Chunk(8, "cccc") };
            // The transfer file holds an older copy: its first chunk matches, its second does not.
            var copy = Path.Combine(folder, "copy");
            File.WriteAllText(copy, "aaaaXbbbcc");
            var queue = new TransferQueue();
            var uploader = new ChunkUploader(new SyncContext { Source = new VfsDefaultFileImpl(-3, new FileInfo(Path.Combine(folder, "data.bin"))) },
                null, null, new DeviceSync(), new LocalFolderTransfer(), queue);

            // The copy is cut back to its last matching chunk; the hand-over to the transfer then reads the data version
            // from the preferences (over the file index: hidden SQL, not to be had here), and stops there.
            Assert.Throws<NullReferenceException>(() => uploader.TryUpload(new VfsDefaultFileImpl(-3, new FileInfo(copy)), chunks, 77, -3));
            Assert.Equal("aaaa", File.ReadAllText(copy));

            // The transfer's progress, reported on the queue, reaches the file page's row of the file.
            global::AppServices.AppServices.SyncManager = new SyncWorker();
            global::AppServices.AppServices.TransferQueue = queue;
            FilePage page = null;
            try
            {
                FileExplorerObject row = null;
                HeadlessUi.Run(() =>
                {
                    page = new FilePage();
                    HeadlessUi.LayOut(page, 1000, 700);
                    row = new FileExplorerObject { Name = "data.bin", NameAndPath = new[] { "data.bin" }, PathId = 77 };
                    var grid = (ResizableDataGrid)page.GetType().GetField("EmptyFolderView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(page);
                    ((ObservableFileExplorerCollection)grid.ItemsSource).ReplaceItems(new[] { row });
                    // The page's appearance subscribes to the transfers, then asks the registry (hidden SQL) for the repositories.
                    Assert.Throws<NullReferenceException>(() => page.OnPageAppearing());
                });
                long counted = DiagnosticsState.lastSampleTicks;
                queue.ReportState(77, true, true, false, 4, 12);
                Assert.Equal(UIConstants.DOTDOTDOT, HeadlessUi.Run(() => row.SyncProgress));
                queue.ReportState(77, false, false, false, 8, 12);
                Assert.Equal("67%", HeadlessUi.Run(() => row.SyncProgress));
                // The status page reloads its transfer lists when this counter grows.
                Assert.Equal(counted + 2, DiagnosticsState.lastSampleTicks);
            }
            finally
            {
                if (page != null) HeadlessUi.Run(() => page.OnBackButtonPressed());
                global::AppServices.AppServices.SyncManager = null;
                global::AppServices.AppServices.TransferQueue = null;
            }
        }
    }
}

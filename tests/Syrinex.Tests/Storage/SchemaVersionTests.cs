using System.IO;
using syrinex.filesystem;
using Xunit;

namespace Syrinex.Tests.Storage
{
    public class SchemaVersionTests
    {
        [Fact]
        public void A_version_1_settings_database_is_upgraded_to_2_once_and_gains_the_name_mapping()
        {
            var db = StorageDb.Db;
            var path = StorageDb.NewFile();
            // A version-1 settings database as StoreInitializer stamps it, with the label sequence table of that version.
            StorageDb.Run(path, (conn, txn) =>
            {
                foreach (var sql in new[] { "CREATE TABLE USER_MESSAGE (ID, TFILE, TLINE, DTCREATEMS, FROMALERT, ACKNOWLEDGED, USERID, MESSAGE, TEXTTYPE, VIBRATE)", "CREATE TABLE " + SYRINEXPath.labelSequenceStmtName + " (id INTEGER)" })
                {
                    using (var cmd = db.MakeDBCmd(sql)) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); }
                }
            });
            new StoreInitializer(path, db).Dispose();
            Assert.Equal(1L, StorageDb.Scalar(path, "SELECT version FROM database_version"));

            var store = new TransactionalDbStore(path, db);
            store.SetBaseNameForLocal("local-1", "base-1");
            store.SetLocalForBaseName("base-2", "local-2");
            store.Dispose();
            Assert.Equal(2L, StorageDb.Scalar(path, "SELECT version FROM database_version"));

            // Reopened at version 2: nothing is upgraded again, the pairs are kept and new ids follow the stored ones.
            store = new TransactionalDbStore(path, db);
            Assert.Equal(("base-1", "local-2"), (store.GetBaseNameForLocal("local-1"), store.GetLocalForBaseName("base-2")));
            store.SetBaseNameForLocal("local-2", "base-3");
            store.SetBaseNameForLocal("local-9", "base-9");
            Assert.Equal(("local-2", null), (store.GetLocalForBaseName("base-3"), store.GetLocalForBaseName("base-2")));
            store.Dispose();
            Assert.Equal(2L, StorageDb.Scalar(path, "SELECT MAX(id) FROM " + SYRINEXPath.baseNameAndLocalIdentifierStmtName));
        }

        [Fact]
        public void Segment_folders_and_range_files_are_found_by_their_names()
        {
            var root = TestEnvironment.NewTempDirectory("segments");
            var paths = new DataPathResolver(root);
            foreach (long segment in new[] { -1L, -3L })
            {
                Directory.CreateDirectory(paths.GetSegmentPath(segment));
            }
            File.WriteAllText(paths.GetRangeFilePath(-3, 0), "");
            File.WriteAllText(paths.GetRangeFilePath(-3, 2), "");
            File.WriteAllText(Path.Combine(paths.GetSegmentPath(-3), "entry-x.db"), "");

            Assert.Equal(new[] { -1L, -3L }, paths.ListDirectoryIds());
            Assert.Equal(new[] { 0L, 2L }, paths.ListFileIds(-3));
            Assert.Equal(2L, paths.GetLastFileId(-3));
        }

        [Fact]
        public void The_transfer_from_the_old_data_folder_reads_its_config_and_leaves_the_marker_files()
        {
            var db = StorageDb.Db;
            var appData = TestEnvironment.NewTempDirectory("appdata");
            var oldDir = Path.Combine(appData, "2024.12.04-1");
            Directory.CreateDirectory(oldDir);
            StorageDb.Run(Path.Combine(oldDir, "platform.sqlite"), (conn, txn) =>
            {
                using (var cmd = db.MakeDBCmd("CREATE TABLE config (name TEXT, value TEXT)")) { cmd.SetConnection(conn); cmd.SetTransaction(txn); cmd.ExecuteNonQuery(); }
            });

            new DatabaseMigrator(db, appData).Run();

            // No port stored: the default 8800 (hex 2260); no secret: nothing is copied, the old folder is removed.
            var transfer = Path.Combine(appData, "transfer-from-2024.12.04-1");
            Assert.Equal(new[] { "2260" }, File.ReadAllLines(Path.Combine(transfer, "last-version.txt")));
            Assert.Equal(3, File.ReadAllLines(Path.Combine(transfer, "2024.12.04")).Length);
            Assert.False(Directory.Exists(oldDir));
        }
    }
}

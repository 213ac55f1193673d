using System.Linq;
using syrinex.vfs;
using Xunit;

namespace Syrinex.Tests.Storage
{
    public class StoreTests
    {
        [Fact]
        public void A_store_with_named_parameters_creates_inserts_finds_updates_and_deletes()
        {
            var db = StorageDb.Db;
            var path = StorageDb.NewFile();
            var files = new VfsNodeStore(db);
            var links = new KeyValueStore(db, 40);

            StorageDb.Run(path, (conn, txn) =>
            {
                files.CreateSchema(conn, txn);
                links.CreateSchema(conn, txn);
                files.InsertNode(conn, txn, new FileEntry { Id = 1, RowVersion = 3, Name = "a.txt", ModifiedAt = 10, Revision = 2, Code = "h1", Position = 5, Kind = VfsKind.DEFAULT });
                files.InsertNode(conn, txn, new FileEntry { Id = 10, RowVersion = 1, Name = "docs", ModifiedAt = -1, Revision = 0, Code = "", Position = 0, Kind = VfsKind.DEFAULT });
                files.InsertNode(conn, txn, new FileEntry { Id = 11, RowVersion = 1, Name = "pending", ModifiedAt = -1, Revision = 0, Code = "", Position = 0, Kind = VfsKind.ANDROID_PHOTO });
                links.SetValue(conn, txn, "/mnt", "h-1");
                links.SetValue(conn, txn, "/mnt", "h-2");
            });

            StorageDb.Run(path, (conn, txn) =>
            {
                // The largest id, read in a later transaction; the rows without a handle of kind 3.
                Assert.Equal(11L, files.GetMaxId(conn, txn));
                Assert.Equal(new[] { "pending" }, files.FindAllNodes(conn, txn).Select(e => e.Name));
                var found = files.FindNodeById(conn, txn, 1);
                Assert.Equal(("a.txt", 3L, 10L, 2, "h1", 5L, VfsKind.DEFAULT),
                    (found.Name, found.RowVersion, found.ModifiedAt, found.Revision, found.Code, found.Position, found.Kind));
                Assert.Equal(new[] { "a.txt" }, files.FindChildNodes(conn, txn, 10).Select(e => e.Name));
                Assert.Equal(new[] { "a.txt" }, files.FindNodesByKind(conn, txn, 2).Select(e => e.Name));
                var listed = files.ListDirectoryEntries(conn, txn, 10, new[] { "top" }).Single();
                Assert.Equal(new[] { "top", "docs" }, listed.Tags);
                Assert.Equal(("a.txt", 1L), (listed.Label, listed.Timestamp));

                found.Id = 2;
                found.Name = "b.txt";
                files.UpdateNode(conn, txn, 1, found);
                Assert.Null(files.FindNodeById(conn, txn, 1));
                Assert.Equal("b.txt", files.FindNodeById(conn, txn, 2).Name);
                files.DeleteNode(conn, txn, 2);
                Assert.Null(files.FindNodeById(conn, txn, 2));
                Assert.Equal(0, files.CountChildNodes(conn, txn, 10));

                // The update-then-insert keeps one row per key; each write takes the next row version.
                var link = links.FindByKey(conn, txn, "/mnt");
                Assert.Equal(("h-2", 41L), (link.Value, link.Amount));
                Assert.Single(links.FindAll(conn, txn));
                Assert.Null(links.FindByKey(conn, txn, "/other"));
            });
        }

        [Fact]
        public void An_upsert_updates_the_row_of_its_key_and_stores_its_algorithm_tag()
        {
            var db = StorageDb.Db;
            var items = new ItemStore(db);
            StorageDb.Run(StorageDb.NewFile(), (conn, txn) =>
            {
                // The user table as GetItem reads it (SELECT *): key, password, salt, algorithm.
                using (var cmd = db.MakeDBCmd("CREATE TABLE user (user_key INTEGER, user_password TEXT, user_password_salt INTEGER, user_password_algorithm TEXT DEFAULT '')"))
                {
                    cmd.SetConnection(conn);
                    cmd.SetTransaction(txn);
                    cmd.ExecuteNonQuery();
                }
                // Both of Upsert's statements write the algorithm tag, which GetItem reads back.
                items.Upsert(conn, txn, new ValueBag { Flags = 3, Label = "pw-1", Value = 9, Tag = "a" });
                items.Upsert(conn, txn, new ValueBag { Flags = 3, Label = "pw-2", Value = 10, Tag = "b" });
                var item = items.GetItem(conn, txn, (ChangeKind)3);
                Assert.Equal((3, "pw-2", 10L, "b"), (item.Flags, item.Label, item.Value, item.Tag));
                Assert.Null(items.GetItem(conn, txn, (ChangeKind)4));
            });
        }

        [Fact]
        public void Question_mark_placeholders_bind_in_the_order_of_the_Add_calls()
        {
            var db = StorageDb.Db;
            var path = StorageDb.NewFile();
            var nodes = new NodeRepository(db);
            var mounts = new MountRepository(db);
            var groups = new SequenceRepository(db, 1);
            var counts = new CounterDataAccess(db);

            StorageDb.Run(path, (conn, txn) =>
            {
                nodes.Purge(conn, txn);
                Assert.Equal(0L, nodes.GetMaxNodeId(conn, txn));
                mounts.Purge(conn, txn);
                groups.Purge(conn, txn);
                counts.ExecuteStatement(conn, txn);

                nodes.InsertNode(conn, txn, new FileNode { Id = 100, ParentId = -3, Name = "docs", ModifiedAt = 555, Revision = 7, Kind = VfsKind.DEFAULT });
                long rowId = nodes.FindNodeId(conn, txn, "docs", -3);
                var node = nodes.GetNode(conn, txn, rowId);
                Assert.Equal(("docs", -3L, 555L, 7), (node.Name, node.ParentId, node.ModifiedAt, node.Revision));
                var child = nodes.ListPaths(conn, txn, -3, new[] { "root" }).Single();
                Assert.Equal(new[] { "root", "docs" }, child.Tags);
                Assert.Equal(555L, child.Id);
                nodes.UpdateNode(conn, txn, 556, new FileNode { Id = rowId, ParentId = -4, Name = "papers", ModifiedAt = 7, Kind = VfsKind.DEFAULT });
                node = nodes.GetNode(conn, txn, rowId);
                Assert.Equal(("papers", -4L, 556L), (node.Name, node.ParentId, node.ModifiedAt));
                nodes.DeleteNode(conn, txn, rowId);
                Assert.Equal(-2L, nodes.FindNodeId(conn, txn, "papers", -4));

                // A second save of the same entry and slot updates the row instead of adding one.
                mounts.SaveMount(conn, txn, 5, 2, 10);
                mounts.SaveMount(conn, txn, 5, 2, 11);
                var mount = mounts.ListMounts(conn, txn, 5).Single();
                Assert.Equal((2, 11L), (mount.Index, mount.Sequence));
                mounts.SetMountOffset(conn, txn, 6, 5);
                Assert.Empty(mounts.ListMounts(conn, txn, 5));
                Assert.Equal(11L, mounts.GetMount(conn, txn, 6, 2).Sequence);

                groups.InsertAccount(conn, txn, new UserGroup { Token = "me@example.org", ExpiresAt = 3, IsActive = true });
                var group = groups.ListAccounts(conn, txn).Single();
                Assert.Equal((1L, "me@example.org", 3L, true), (group.Id, group.Token, group.ExpiresAt, group.IsActive));
                group = groups.FindAccount(conn, txn, "me@example.org");
                Assert.Equal((1L, "me@example.org", 3L, true), (group.Id, group.Token, group.ExpiresAt, group.IsActive));
                groups.SetEnabled(conn, txn, false, 1);
                Assert.False(groups.ListAccounts(conn, txn).Single().IsActive);
                groups.DeleteAccount(conn, txn, 1);
                Assert.Empty(groups.ListAccounts(conn, txn));

                counts.SaveLinkCode(conn, txn, 7, 3);
                counts.SaveLinkCode(conn, txn, 7, 4);
                Assert.Equal((4L, 0L), (counts.FindLinkCode(conn, txn, 7), counts.FindLinkCode(conn, txn, 8)));

                // A second save of a link or a value with the same key updates its row; the key is the one the loads read.
                var links = new LinkDataAccess(db);
                var values = new RecordDataAccess(db, 1);
                links.RunLinkCleanupCommand(conn, txn);
                values.ResetStorage(conn, txn);
                links.SaveLink(conn, txn, new IndexedRecord { Id = 7, Kind = 2, Index = 3, Position = 10 });
                links.SaveLink(conn, txn, new IndexedRecord { Id = 7, Kind = 2, Index = 3, Position = 11 });
                links.SaveLink(conn, txn, new IndexedRecord { Id = 7, Kind = 2, Index = 4, Position = 1 });
                Assert.Equal(new[] { 3, 4 }, links.LoadLinkTargets(conn, txn, 7, 2).OrderBy(i => i));
                links.UpdateLinkWeight(conn, txn, 7, 2, 3);
                Assert.Equal(new[] { 4 }, links.LoadLinkTargets(conn, txn, 7, 2));
                values.SaveRecord(conn, txn, new TimestampedRecord { Id = 7, Kind = 2, Modified = 1, Revision = 5, Name = "yes" });
                values.SaveRecord(conn, txn, new TimestampedRecord { Id = 7, Kind = 2, Modified = 1, Revision = 6, Name = "no" });
                var value = values.LoadRecordsByOwner(conn, txn, 7, 2).Single();
                Assert.Equal((1L, 6, "no"), (value.Modified, value.Revision, value.Name));
                value = values.LoadRecordsByKindAndName(conn, txn, 2, "no").Single();
                Assert.Equal((1L, 6), (value.Modified, value.Revision));
                var entries = new EntryDataAccess(db);
                entries.RunMaintenanceCommand(conn, txn);
                entries.SaveEntry(conn, txn, new CompactRecord { Id = 7, Kind = 2, Size = 100, Status = 0 });
                entries.SaveEntry(conn, txn, new CompactRecord { Id = 7, Kind = 2, Size = 200, Status = 0 });
                Assert.Equal(200L, entries.LoadEntriesByIds(conn, txn, new[] { 7L }).Single().Size);
            });
        }
    }
}

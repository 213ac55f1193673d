using System;
using Xunit;

namespace Syrinex.Tests.Storage
{
    public class TransactionTests
    {
        [Fact]
        public void A_failed_transaction_rolls_back_and_a_finished_one_commits()
        {
            var path = StorageDb.NewFile();
            var links = new KeyValueStore(StorageDb.Db, 0);
            StorageDb.Run(path, (conn, txn) => links.CreateSchema(conn, txn));

            Assert.Throws<InvalidOperationException>(() => StorageDb.Run(path, (conn, txn) =>
            {
                links.SetValue(conn, txn, "/lost", "h");
                throw new InvalidOperationException("fails after the write");
            }));
            StorageDb.Run(path, (conn, txn) => links.SetValue(conn, txn, "/kept", "h"));

            StorageDb.Run(path, (conn, txn) =>
            {
                Assert.Null(links.FindByKey(conn, txn, "/lost"));
                Assert.Equal("h", links.FindByKey(conn, txn, "/kept").Value);
            });
        }
    }
}

using System;
using System.IO;
using syrinex.orm.dbinterface;

namespace Syrinex.Tests.Storage
{
    /// <summary>A fresh SQLite file opened through the program's own adapter (the host's DBInterface).</summary>
    internal static class StorageDb
    {
        internal static DBInterface Db => TestEnvironment.Platform.GetDBInterface();

        internal static string NewFile()
        {
            return Path.Combine(TestEnvironment.NewTempDirectory("storage"), "platform.sqlite");
        }

        /// <summary>Runs the action in one transaction of the program's own runner: committed, or rolled back on a throw.</summary>
        internal static void Run(string path, Action<DBConn, DBTxn> action)
        {
            new DatabaseMigrator(Db, Path.GetDirectoryName(path)).Transact(path, action);
        }

        internal static object Scalar(string path, string sql)
        {
            object result = null;
            Run(path, (conn, txn) =>
            {
                using (DBCmd cmd = Db.MakeDBCmd(sql))
                {
                    cmd.SetConnection(conn);
                    cmd.SetTransaction(txn);
                    result = cmd.ExecuteScalar();
                }
            });
            return result;
        }
    }
}

/*
 * Removes every row from USER_MESSAGE by running one unfiltered DELETE through a command bound to
 * the caller's connection and transaction.
 */
using System; using System.Collections.Generic; using System.Data.Common;
using syrinex.orm.dbinterface;using syrinex.vfs;
internal class CleanupHelper { 
    private DBInterface _db;
    internal static readonly string ClearCommandText = (@"DELETE FROM USER_MESSAGE");
    public CleanupHelper(DBInterface db) { _db=db; }
    /// <summary>
    /// The using block disposes only the command, while conn and txn stay open for the caller.
    /// </summary>
    public void DeleteAll(DBConn conn, DBTxn txn) {using (DBCmd cmd = _db.MakeDBCmd(ClearCommandText)) { cmd.SetConnection(conn);cmd.SetTransaction(txn); cmd.ExecuteNonQuery();} }
}

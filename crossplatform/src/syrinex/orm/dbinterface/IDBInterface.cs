/*
 * Defines the database access contracts, so shared code can use SQLite through whichever library
 * each platform supplies. DBInterface creates connections and commands. Callers attach a
 * connection and optionally a transaction to a command, then execute it.
 */
using System;
using System.Data.Common;

using syrinex.platform;

namespace syrinex.orm.dbinterface
{
    public interface DBInterface
    {
        // We use a factory pattern, because different platforms have different
        // SQLite libraries
        DBConn MakeDBConn(String dbFileName, DBOpenMode dbOpenMode);
        DBCmd MakeDBCmd(String sql);
    }

    public enum DBOpenMode
    {
        ReadOnly,
        ReadWrite,
    }

    public interface DBConn : IDisposable
    {
        void Open();
        DBTxn BeginTransaction();
        void Close();
    }

    public interface DBCmd : IDisposable
    {
        /// <summary>
        /// String and long parameters each have an Add and a Set method, keyed by parameter name.
        /// </summary>
        void AddStringParam(String name, String value);
        void SetStringParam(String name, String value);
        void AddLongParam(String name, long value);
        void SetLongParam(String name, long value);
        void SetConnection(DBConn conn);
        void SetTransaction(DBTxn txn);
        int ExecuteNonQuery();
        Object ExecuteScalar();
        /// <summary>
        /// Only member that exposes a library type: the reader is System.Data.Common's
        /// DbDataReader.
        /// </summary>
        DbDataReader ExecuteReader();
    }

    public interface DBTxn : IDisposable
    {
        void Commit();
        void Rollback();
    }
}

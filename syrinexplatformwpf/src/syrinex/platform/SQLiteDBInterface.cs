using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Microsoft.Data.Sqlite;
using syrinex.orm.dbinterface;

namespace syrinex.platform
{
    /// <summary>
    /// The shared code's database factory on Microsoft.Data.Sqlite. Connections are not pooled, so a database file
    /// can be moved or deleted as soon as its connection is closed; foreign keys are not enforced (the entry tables
    /// declare references to tables that are never created).
    /// </summary>
    public class SQLiteDBInterface : DBInterface
    {
        public DBConn MakeDBConn(string dbFileName, DBOpenMode dbOpenMode)
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = dbFileName,
                Mode = dbOpenMode == DBOpenMode.ReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate,
                Pooling = false,
                // SQLite's own default, which this build of it does not keep.
                ForeignKeys = false,
            };
            return new SQLiteDBConn(new SqliteConnection(builder.ToString()));
        }

        public DBCmd MakeDBCmd(string sql)
        {
            return new SQLiteDBCmd(sql);
        }
    }

    internal sealed class SQLiteDBConn : DBConn
    {
        internal readonly SqliteConnection Connection;

        internal SQLiteDBConn(SqliteConnection connection)
        {
            Connection = connection;
        }

        public void Open() => Connection.Open();
        public DBTxn BeginTransaction() => new SQLiteDBTxn(Connection.BeginTransaction());
        public void Close() => Connection.Close();
        public void Dispose() => Connection.Dispose();
    }

    internal sealed class SQLiteDBTxn : DBTxn
    {
        internal readonly SqliteTransaction Transaction;

        internal SQLiteDBTxn(SqliteTransaction transaction)
        {
            Transaction = transaction;
        }

        public void Commit() => Transaction.Commit();
        public void Rollback() => Transaction.Rollback();
        public void Dispose() => Transaction.Dispose();
    }

    /// <summary>
    /// Statements written with bare '?' placeholders get them bound in the order of the Add* calls, whatever names
    /// the calls give; statements with named placeholders bind by name. Parameters the statement does not name are
    /// ignored, a parameter without a name gets a generated one, and adding a name twice keeps the last value.
    /// </summary>
    internal sealed class SQLiteDBCmd : DBCmd
    {
        private readonly SqliteCommand command = new SqliteCommand();
        private readonly Dictionary<string, SqliteParameter> byName = new Dictionary<string, SqliteParameter>();
        private readonly bool positional;
        private int added;

        internal SQLiteDBCmd(string sql)
        {
            command.CommandText = RewritePlaceholders(sql, out positional);
        }

        public void AddStringParam(string name, string value) => Add(name, value);
        public void SetStringParam(string name, string value) => Set(name, value);
        public void AddLongParam(string name, long value) => Add(name, value);
        public void SetLongParam(string name, long value) => Set(name, value);

        public void SetConnection(DBConn conn)
        {
            command.Connection = ((SQLiteDBConn)conn).Connection;
        }

        public void SetTransaction(DBTxn txn)
        {
            command.Transaction = (txn as SQLiteDBTxn)?.Transaction;
        }

        public int ExecuteNonQuery() => command.ExecuteNonQuery();
        public object ExecuteScalar() => command.ExecuteScalar();
        public DbDataReader ExecuteReader() => command.ExecuteReader();
        public void Dispose() => command.Dispose();

        private void Add(string name, object value)
        {
            string key = name ?? "";
            if (!positional && key.Length != 0 && byName.TryGetValue(key, out SqliteParameter existing))
            {
                existing.Value = value ?? DBNull.Value;
                return;
            }
            string bound = positional ? "@p" + added : key.Length != 0 ? key : "@unnamed" + added;
            added++;
            SqliteParameter parameter = command.Parameters.AddWithValue(bound, value ?? DBNull.Value);
            byName[key.Length != 0 ? key : bound] = parameter;
        }

        private void Set(string name, object value)
        {
            byName[name ?? ""].Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Replaces each bare '?' outside quotes and brackets with @p0, @p1, ... in order of appearance.
        /// </summary>
        private static string RewritePlaceholders(string sql, out bool positional)
        {
            positional = false;
            if (sql == null || sql.IndexOf('?') < 0)
            {
                return sql;
            }
            var text = new StringBuilder(sql.Length + 16);
            char quote = '\0';
            int count = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (quote != '\0')
                {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '`')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == '?' && (i + 1 == sql.Length || !char.IsDigit(sql[i + 1])))
                {
                    text.Append("@p").Append(count++);
                    continue;
                }
                text.Append(c);
            }
            positional = count > 0;
            return text.ToString();
        }
    }
}

/*
 * Wraps one sqlite-net SQLiteConnection, opened on the given path at construction. Every method
 * uses that connection until CloseDb.
 */
using SQLite;
using System.Collections.Generic;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    public class SQLiteDbMgr : ISQLiteDbMgr
    {
        private readonly SQLiteConnection _connection;

        public SQLiteDbMgr(string databasePath)
        {
            _connection = new SQLiteConnection(databasePath);
        }

        public bool IntegrityCheck()
        {
            try
            {
                // ExecuteScalar reads the first row. A sound file answers with the single row ok;
                // otherwise the first row describes a problem, so the comparison fails.
                return _connection.ExecuteScalar<string>("PRAGMA integrity_check") == "ok";
            }
            catch (SQLiteException)
            {
                // A file that is not a database fails the check rather than throwing.
                return false;
            }
        }

        public void CloseDb()
        {
            _connection.Close();
        }

        public void CreateTable<T>()
        {
            _connection.CreateTable(typeof(T));
        }

        public List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName)
        {
            return _connection.GetTableInfo(tableName);
        }

        public ITableQueryWrapper<T> Table<T>() where T : new()
        {
            return new TableQueryWrapper<T>(_connection.Table<T>());
        }

        public bool UpdateOrInsert(object item)
        {
            // InsertOrReplace returns the number of rows written, so writing one row gives true.
            return _connection.InsertOrReplace(item) > 0;
        }
    }
}

using SQLite;
using System.Collections.Generic;

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ISQLiteDbMgr
    {
        /// <summary>True only when the database answers its integrity check with ok.</summary>
        bool IntegrityCheck();
        void CloseDb();
        void CreateTable<T>();
        List<SQLiteConnection.ColumnInfo> GetTableInfo(string tableName);
        ITableQueryWrapper<T> Table<T>() where T : new();
        /// <summary>Inserts the item, or replaces the row with its primary key; true when a row was written.</summary>
        bool UpdateOrInsert(object item);
    }
}

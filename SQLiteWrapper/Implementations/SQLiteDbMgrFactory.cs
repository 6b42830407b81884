/*
 * Builds the path folder/dbName.sqlite, the same form as BackupAndRecovery.DbPath, and opens a new
 * manager on it.
 */
using System.IO;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    public class SQLiteDbMgrFactory : ISQLiteDbMgrFactory
    {
        public ISQLiteDbMgr CreateInstance(string folder, string dbName)
        {
            return new SQLiteDbMgr(Path.Combine(folder, dbName + ".sqlite"));
        }
    }
}

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ISQLiteDbMgrFactory
    {
        /// <summary>Opens, or creates, the database folder/dbName.sqlite.</summary>
        ISQLiteDbMgr CreateInstance(string folder, string dbName);
    }
}

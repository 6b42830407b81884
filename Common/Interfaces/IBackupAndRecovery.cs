namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IBackupAndRecovery
    {
        /// <summary>Backs the database up now, and again once a day.</summary>
        void InitBackup();
        /// <summary>
        /// Called with the corrupted database closed: moves it aside and puts a sound backup in its
        /// place; false when there is none.
        /// </summary>
        bool RecoverDatabase();
    }
}

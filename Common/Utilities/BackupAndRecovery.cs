using System;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// Keeps a backup of folder/dbName.sqlite beside it, as dbName_backup.sqlite, and puts it back in
    /// place of a corrupted database.
    /// </summary>
    public class BackupAndRecovery : IBackupAndRecovery
    {
        private static readonly TimeSpan BackupInterval = TimeSpan.FromDays(1);
        private readonly string _folder;
        private readonly string _backupName;
        private readonly string _databasePath;
        private readonly string _backupPath;
        private readonly string _corruptedPath;
        private readonly string _ownerName;
        private readonly ILog _log;
        private readonly ISQLiteDbMgrFactory _dbMgrFactory;
        private readonly ITimerFactory _timerFactory;
        private Timer _backupTimer;

        public BackupAndRecovery(string folder, string dbName, string ownerName, ILog log, ISQLiteDbMgrFactory dbMgrFactory, ITimerFactory timerFactory)
        {
            _folder = folder;
            _backupName = dbName + "_backup";
            _databasePath = Path.Combine(folder, dbName + ".sqlite");
            _backupPath = Path.Combine(folder, _backupName + ".sqlite");
            _corruptedPath = Path.Combine(folder, dbName + "_corrupted.sqlite");
            _ownerName = ownerName;
            _log = log;
            _dbMgrFactory = dbMgrFactory;
            _timerFactory = timerFactory;
        }

        public void InitBackup()
        {
            Backup(null);
            _backupTimer = _timerFactory.CreateTimer(Backup, BackupInterval, BackupInterval);
        }

        public bool RecoverDatabase()
        {
            if (File.Exists(_databasePath))
            {
                File.Delete(_corruptedPath);
                File.Move(_databasePath, _corruptedPath);
                _log.Info($"RecoverDatabase - {_ownerName}: moved the corrupted database to {_corruptedPath}");
            }

            if (!File.Exists(_backupPath))
            {
                _log.Warning($"RecoverDatabase - {_ownerName}: no backup to recover from");
                return false;
            }

            var backup = _dbMgrFactory.CreateInstance(_folder, _backupName);
            var backupIsSound = backup.IntegrityCheck();
            backup.CloseDb();
            if (!backupIsSound)
            {
                _log.Warning($"RecoverDatabase - {_ownerName}: the backup failed its integrity check");
                return false;
            }

            File.Copy(_backupPath, _databasePath, true);
            _log.Info($"RecoverDatabase - {_ownerName}: restored the database from {_backupPath}");
            return true;
        }

        private void Backup(object state)
        {
            try
            {
                File.Copy(_databasePath, _backupPath, true);
                _log.Trace($"Backup - {_ownerName}: backed up the database to {_backupPath}");
            }
            catch (IOException exception)
            {
                _log.Error($"Backup - {_ownerName}: {exception.Message}");
            }
        }
    }
}

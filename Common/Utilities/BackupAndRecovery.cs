/*
 * Keeps one copy of a SQLite database file beside it and puts that copy back when the database is
 * corrupt. InitBackup copies the file immediately and then once a day on a timer thread.
 * RecoverDatabase moves the live file aside, opens the copy through the SQLite factory to check
 * its integrity, and copies it back only if the check passes. All file names come from DbPath, so
 * the copies differ from the live file only by a _backup or _corrupted suffix.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>Keeps folder/dbName.sqlite backed up beside it as dbName_backup.sqlite, and restores it from there.</summary>
    public class BackupAndRecovery : IBackupAndRecovery
    {
        private readonly string _folder;
        private readonly string _dbName;
        private readonly string _ownerName;
        private readonly ILog _log;
        private readonly ISQLiteDbMgrFactory _dbMgrFactory;
        private readonly ITimerFactory _timerFactory;
        /// <summary>
        /// Held in a field so the timer stays referenced, because an unreferenced Timer can be
        /// collected and stop firing.
        /// </summary>
        private Timer _backupTimer;

        public BackupAndRecovery(string folder, string dbName, string ownerName, ILog log, ISQLiteDbMgrFactory dbMgrFactory, ITimerFactory timerFactory)
        {
            _folder = folder;
            _dbName = dbName;
            _ownerName = ownerName;
            _log = log;
            _dbMgrFactory = dbMgrFactory;
            _timerFactory = timerFactory;
        }

        public void InitBackup()
        {
            // The first backup runs on the caller's thread before the timer exists, and the timer
            // first fires one day later.
            Backup(null);
            _backupTimer = _timerFactory.CreateTimer(Backup, TimeSpan.FromDays(1), TimeSpan.FromDays(1));
        }

        public bool RecoverDatabase()
        {
            if (File.Exists(DbPath(_dbName)))
            {
                // File.Move throws when the target exists, so an earlier _corrupted file is
                // deleted first; File.Delete ignores a missing file.
                File.Delete(DbPath(_dbName + "_corrupted"));
                File.Move(DbPath(_dbName), DbPath(_dbName + "_corrupted"));
                _log.Info($"RecoverDatabase - {_ownerName}: moved the corrupted database aside");
            }

            if (!File.Exists(DbPath(_dbName + "_backup")))
            {
                _log.Warning($"RecoverDatabase - {_ownerName}: no backup to recover from");
                return false;
            }

            // The factory would create an empty database for a missing file, which is why
            // existence is checked above. The manager is closed before the copy so the file is no
            // longer held open.
            var backup = _dbMgrFactory.CreateInstance(_folder, _dbName + "_backup");
            var backupIsSound = backup.IntegrityCheck();
            backup.CloseDb();
            if (!backupIsSound)
            {
                _log.Warning($"RecoverDatabase - {_ownerName}: the backup failed its integrity check");
                return false;
            }

            File.Copy(DbPath(_dbName + "_backup"), DbPath(_dbName), true);
            _log.Info($"RecoverDatabase - {_ownerName}: restored the database from its backup");
            return true;
        }

        private void Backup(object state)
        {
            try
            {
                // Overwrites the previous copy, so only the latest backup is kept. A missing
                // database throws FileNotFoundException, which is an IOException, and is only
                // logged.
                File.Copy(DbPath(_dbName), DbPath(_dbName + "_backup"), true);
                _log.Trace($"Backup - {_ownerName}: backed up the database");
            }
            catch (IOException exception)
            {
                // Caught, because an exception on the timer's thread would end the agent.
                _log.Error($"Backup - {_ownerName}: {exception.Message}");
            }
        }

        private string DbPath(string name)
        {
            return Path.Combine(_folder, name + ".sqlite");
        }
    }
}

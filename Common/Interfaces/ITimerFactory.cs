/*
 * Creates the System.Threading timer that BackupAndRecovery uses for daily backups.
 */
using System;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface ITimerFactory
    {
        Timer CreateTimer(TimerCallback callback, TimeSpan dueTime, TimeSpan period);
    }
}

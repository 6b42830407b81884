/*
 * Creates a System.Threading.Timer with no state object; it starts counting immediately and calls
 * back on a thread-pool thread.
 */
using System;
using System.Threading;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    public class SystemThreadingTimerFactory : ITimerFactory
    {
        public Timer CreateTimer(TimerCallback callback, TimeSpan dueTime, TimeSpan period)
        {
            return new Timer(callback, null, dueTime, period);
        }
    }
}

/*
 * Wires each plugin that the agent finds by IStartupEventSubscriber to StartupComplete, holding
 * the _syncObj lock while it does so.
 */
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Plugin.Startup
{
    public sealed partial class StartupPlugin
    {
        /// <summary>
        ///     Adds each plugin that the agent finds by IStartupEventSubscriber as a handler of StartupComplete.
        /// </summary>
        private void RegisterStartupEventSubscribers()
        {
            lock (_syncObj)
            {
                var subscribers = _agent.FindPluginsByType(typeof(IStartupEventSubscriber));
                // A null result adds nothing, and an empty list adds nothing either.
                if (subscribers == null)
                {
                    _log.Debug("RegisterStartupEventSubscribers plugin is null");
                    return;
                }

                foreach (var plugin in subscribers)
                {
                    // Calling this twice adds each handler twice, so each plugin would then
                    // receive StartupComplete twice.
                    StartupComplete += ((IStartupEventSubscriber)plugin).OnStartupComplete;
                }
            }
        }
    }
}

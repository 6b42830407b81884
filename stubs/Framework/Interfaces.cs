// Stand-in of the agent framework's plugin interfaces: the host program that loads this plug-in
// can't be had here.
using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces.AgentEvents;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>Marks a plugin that the agent loads.</summary>
    public interface IFrameworkPlugin
    {
    }

    public interface IAgentPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();
        void OnStartPlugin();
        void OnStopPlugin();
    }

    public interface ILog
    {
        void Trace(string message);
        void Trace(Exception exception, string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(string message);
    }

    public interface IAgent
    {
        string AgentDataDirectory { get; }
        string RegPathAppProduct { get; }
        ILog CreateLogger(string logId, Type type);
        void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);
        void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler);
        List<IFrameworkPlugin> FindPluginsByType(Type type);
    }
}

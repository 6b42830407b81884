// Stand-in of the agent that loads plugins: it hands plugins their logger, data directory and
// registry path, finds plugins by type and raises the agent's events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;

namespace Torritix.Client.Framework
{
    public class Agent : IAgent
    {
        private readonly TextWriter _logWriter;
        private readonly List<IFrameworkPlugin> _plugins = new List<IFrameworkPlugin>();
        private readonly Dictionary<string, EventHandler<EventManagerArgs>> _handlers = new Dictionary<string, EventHandler<EventManagerArgs>>();

        public Agent(string agentDataDirectory, string regPathAppProduct, TextWriter logWriter)
        {
            AgentDataDirectory = agentDataDirectory;
            RegPathAppProduct = regPathAppProduct;
            _logWriter = TextWriter.Synchronized(logWriter);
        }

        public string AgentDataDirectory { get; }
        public string RegPathAppProduct { get; }

        public ILog CreateLogger(string logId, Type type)
        {
            return new TextWriterLog(logId, _logWriter);
        }

        public void AddPlugin(IFrameworkPlugin plugin)
        {
            _plugins.Add(plugin);
        }

        public List<IFrameworkPlugin> FindPluginsByType(Type type)
        {
            return _plugins.Where(type.IsInstanceOfType).ToList();
        }

        public void RegisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
        {
            _handlers.TryGetValue(eventId, out var handlers);
            _handlers[eventId] = handlers + handler;
        }

        public void UnregisterForEvent(string eventId, EventHandler<EventManagerArgs> handler)
        {
            _handlers.TryGetValue(eventId, out var handlers);
            _handlers[eventId] = handlers - handler;
        }

        public void RaiseEvent(string eventId, EventManagerArgs args)
        {
            _handlers.TryGetValue(eventId, out var handlers);
            handlers?.Invoke(this, args);
        }

        private sealed class TextWriterLog : ILog
        {
            private readonly string _logId;
            private readonly TextWriter _writer;

            public TextWriterLog(string logId, TextWriter writer)
            {
                _logId = logId;
                _writer = writer;
            }

            public void Trace(string message) => Write("TRACE", message);
            public void Trace(Exception exception, string message) => Write("TRACE", $"{message} {exception}".TrimStart());
            public void Debug(string message) => Write("DEBUG", message);
            public void Info(string message) => Write("INFO", message);
            public void Warning(string message) => Write("WARN", message);
            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                _writer.WriteLine($"{level} [{_logId}] {message}");
            }
        }
    }

    /// <summary>
    /// What Windows does on a power event, through the native stand-in (stubs/native): for
    /// PBT_POWERSETTINGCHANGE the registered setting callback gets the data, for other codes the
    /// suspend/resume callback is called.
    /// </summary>
    public static class PowerEventTrigger
    {
        [DllImport("powrprof.dll", EntryPoint = "StandInRaisePowerEvent")]
        public static extern void Raise(int type, int data);
    }
}

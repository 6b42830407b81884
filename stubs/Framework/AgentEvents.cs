// Stand-in of the agent framework's event arguments: the host program that loads this plug-in
// can't be had here.
using System;

namespace Torritix.Client.Framework.Interfaces.AgentEvents
{
    public class EventManagerArgs : EventArgs
    {
        public string EventName { get; set; }
    }

    public class UserLogonEventArgs : EventManagerArgs
    {
        public string Domain { get; set; }
        public string UserName { get; set; }
    }

    public class SessionChangeEventArgs : EventManagerArgs
    {
        public SessionChangeDescription Description { get; set; }
    }

    public class SessionChangeDescription
    {
        public int SessionId { get; set; }
        public SessionChangeEventType Reason { get; set; }
    }

    /// <summary>Windows' session-change codes.</summary>
    public enum SessionChangeEventType
    {
        RemoteConnect = 3,
        RemoteDisconnect = 4
    }
}

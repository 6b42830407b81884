// Stand-in of the agent framework's plugin description types: the host program that loads this
// plug-in can't be had here.
using System;

namespace Torritix.Client.Framework.Common
{
    public class AgentPluginInfo
    {
        public Guid PluginGuid { get; set; }
        public string PluginName { get; set; }
        public string PluginDescription { get; set; }
        public string PluginVersion { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public PluginAttribute(string guid, string name)
        {
        }

        public string Version { get; set; }
    }
}

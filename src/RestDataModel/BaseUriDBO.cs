/*
 * SQLite row that maps a plugin identifier, its primary key, to a cached base URI.
 */
using SQLite;

namespace Torritix.Remediation.Agent.Plugin.Startup.RestDataModel
{
    public class BaseUriDBO
    {
        [PrimaryKey]
        public string PluginIdentifier { get; set; }
        public string CachedBaseUri { get; set; }
    }
}

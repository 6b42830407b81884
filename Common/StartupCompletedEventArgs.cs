using System;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Remediation.Agent.Common
{
    /// <summary>What the Startup Plugin hands the other plugins when startup completes.</summary>
    public class StartupCompletedEventArgs : EventArgs
    {
        public bool DeviceRegistered { get; set; }
        public IRestAdapter RestAdapter { get; set; }
    }
}

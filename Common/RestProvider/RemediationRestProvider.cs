using System;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Remediation.Agent.Common.RestProvider
{
    /// <summary>The REST adapter for the Remediation service at BaseUri. Nothing here sends requests yet, so the agent and log are not kept.</summary>
    public class RemediationRestProvider : IRestAdapter
    {
        public RemediationRestProvider(IAgent agent, ILog log)
        {
        }

        public Uri BaseUri { get; set; }
    }
}

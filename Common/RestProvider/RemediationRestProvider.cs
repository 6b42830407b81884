using System;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;

namespace Torritix.Remediation.Agent.Common.RestProvider
{
    /// <summary>The REST adapter for the Remediation service at BaseUri.</summary>
    public class RemediationRestProvider : IRestAdapter
    {
        private readonly IAgent _agent;
        private readonly ILog _log;

        public RemediationRestProvider(IAgent agent, ILog log)
        {
            _agent = agent;
            _log = log;
        }

        public Uri BaseUri { get; set; }
    }
}

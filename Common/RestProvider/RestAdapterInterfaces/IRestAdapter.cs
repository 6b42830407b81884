/*
 * Exposes the service base address, which RemediationRestProvider implements with a settable
 * BaseUri.
 */
using System;

namespace Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces
{
    public interface IRestAdapter
    {
        Uri BaseUri { get; }
    }
}

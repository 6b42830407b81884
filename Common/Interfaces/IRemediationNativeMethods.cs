/*
 * Declares the power notification and session calls that RemediationNativeMethods implements. Each
 * register method returns a registration handle, which is IntPtr.Zero on failure in that
 * implementation; the matching unregister method takes that handle back.
 */
using System;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interop;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRemediationNativeMethods
    {
        IntPtr PowerSettingRegisterNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref Guid powerSetting);
        IntPtr PowerRegisterSuspendResumeNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient);
        bool PowerSettingUnregisterNotification(ILog log, IntPtr registrationHandle);
        bool PowerUnregisterSuspendResumeNotification(ILog log, IntPtr registrationHandle);
        bool RemoteLogonSessionsArePresent(ILog log);
    }
}

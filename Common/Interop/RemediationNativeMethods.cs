/*
 * Puts the powrprof and wtsapi32 imports behind IRemediationNativeMethods as one shared instance.
 * A register call turns a nonzero Win32 result into a logged error and IntPtr.Zero, so callers
 * test the handle it returns. An unregister call turns its result into a bool.
 * RemoteLogonSessionsArePresent reads the native session array in place and frees it however the
 * scan ends.
 */
using System;
using System.Runtime.InteropServices;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Interop
{
    public sealed class RemediationNativeMethods : IRemediationNativeMethods
    {
        /// <summary>The monitor power setting: its data is 0 when the display is off, 1 when on, 2 when dimmed.</summary>
        public static readonly Guid GUID_MONITOR_POWER_ON = new Guid("02731015-4510-4526-99E6-E5A17EBD1AEA");
        public static readonly RemediationNativeMethods Instance = new RemediationNativeMethods();
        private const int WTSActive = 0;
        private const string RemoteWinStationPrefix = "RDP-Tcp#";

        private RemediationNativeMethods()
        {
        }

        public IntPtr PowerSettingRegisterNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, ref Guid powerSetting)
        {
            // The Guid the caller passes is replaced, so registration is always for the monitor
            // power setting, and the caller's variable holds that Guid afterwards.
            powerSetting = GUID_MONITOR_POWER_ON;
            var result = NativeMethods.PowerSettingRegisterNotification(ref powerSetting, NativeMethods.DEVICE_NOTIFY_CALLBACK, ref recipient, out var handle);
            return Registered(log, nameof(PowerSettingRegisterNotification), result, handle);
        }

        public IntPtr PowerRegisterSuspendResumeNotification(ILog log, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient)
        {
            var result = NativeMethods.PowerRegisterSuspendResumeNotification(NativeMethods.DEVICE_NOTIFY_CALLBACK, ref recipient, out var handle);
            return Registered(log, nameof(PowerRegisterSuspendResumeNotification), result, handle);
        }

        public bool PowerSettingUnregisterNotification(ILog log, IntPtr registrationHandle)
        {
            return NativeMethods.PowerSettingUnregisterNotification(registrationHandle) == NativeMethods.ERROR_SUCCESS;
        }

        public bool PowerUnregisterSuspendResumeNotification(ILog log, IntPtr registrationHandle)
        {
            return NativeMethods.PowerUnregisterSuspendResumeNotification(registrationHandle) == NativeMethods.ERROR_SUCCESS;
        }

        /// <summary>Whether an active session is a remote desktop session.</summary>
        public bool RemoteLogonSessionsArePresent(ILog log)
        {
            // IntPtr.Zero names the local server, reserved must be 0 and version must be 1. On
            // failure nothing was allocated, so the method returns before the try block and
            // WTSFreeMemory is not called.
            if (!NativeMethods.WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, out var sessions, out var count))
            {
                log.Error($"RemoteLogonSessionsArePresent - WTSEnumerateSessions failed with error code {Marshal.GetLastWin32Error()}");
                return false;
            }

            try
            {
                // The entries lie back to back, so entry index sits at sessions plus index times
                // this size. With a string pointer inside, the size is 12 bytes in a 32-bit
                // process and 24 in a 64-bit one.
                var size = Marshal.SizeOf<WTS_SESSION_INFO>();
                for (var index = 0; index < count; index++)
                {
                    var session = Marshal.PtrToStructure<WTS_SESSION_INFO>(sessions + index * size);
                    // Only an Active session whose station name starts with the prefix, for
                    // example RDP-Tcp#3, counts; the console session or a disconnected session
                    // does not.
                    if (session.State == WTSActive && session.WinStationName.StartsWith(RemoteWinStationPrefix, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                NativeMethods.WTSFreeMemory(sessions);
            }
        }

        /// <summary>
        /// Both register methods use this helper. On ERROR_SUCCESS it returns the handle; otherwise
        /// it logs, for example "failed with error code 5", and returns IntPtr.Zero.
        /// </summary>
        private static IntPtr Registered(ILog log, string methodName, uint result, IntPtr handle)
        {
            if (result == NativeMethods.ERROR_SUCCESS)
            {
                return handle;
            }

            log.Error($"{methodName} - failed with error code {result}");
            return IntPtr.Zero;
        }
    }
}

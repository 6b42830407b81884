/*
 * Declares the P/Invoke signatures for power notification registration in powrprof.dll and for
 * session enumeration in wtsapi32.dll, with the Windows constants passed to them or compared
 * against them.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>Windows' power broadcast codes and the power and session functions of powrprof.dll and wtsapi32.dll.</summary>
    public static class NativeMethods
    {
        public const int PBT_APMSUSPEND = 0x4;
        public const int PBT_APMRESUMESUSPEND = 0x7;
        public const int PBT_APMPOWERSTATUSCHANGE = 0xA;
        public const int PBT_APMRESUMEAUTOMATIC = 0x12;
        public const int PBT_POWERSETTINGCHANGE = 0x8013;
        /// <summary>
        /// Tells the power register functions that the recipient is a
        /// DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS with a callback, not a window handle.
        /// </summary>
        internal const uint DEVICE_NOTIFY_CALLBACK = 2;
        /// <summary>
        /// The powrprof functions return a Win32 error code, and RemediationNativeMethods counts
        /// only this value as success.
        /// </summary>
        internal const uint ERROR_SUCCESS = 0;

        [DllImport("powrprof.dll")]
        internal static extern uint PowerRegisterSuspendResumeNotification(uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, out IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        internal static extern uint PowerUnregisterSuspendResumeNotification(IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        internal static extern uint PowerSettingRegisterNotification(ref Guid settingGuid, uint flags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient, out IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        internal static extern uint PowerSettingUnregisterNotification(IntPtr registrationHandle);

        /// <summary>
        /// SetLastError lets a failure code be read through Marshal.GetLastWin32Error, whereas the
        /// powrprof imports return their code directly.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSEnumerateSessionsW(IntPtr server, int reserved, int version, out IntPtr sessionInfo, out int count);

        /// <summary>
        /// Frees the session array that WTSEnumerateSessionsW allocated; it is called in a finally
        /// block once the array has been read.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        internal static extern void WTSFreeMemory(IntPtr memory);
    }
}

using System;
using System.Runtime.InteropServices;

namespace Torritix.Remediation.Agent.Common.Interop
{
    /// <summary>The form of the callback that power notifications are delivered to.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate int DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

    [StructLayout(LayoutKind.Sequential)]
    public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
    {
        public DeviceNotifyCallbackRoutine Callback;
        public IntPtr Context;
    }

    /// <summary>A power setting's new value; the monitor power setting's Data is a DWORD.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public int DataLength;
        public int Data;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WTS_SESSION_INFO
    {
        public int SessionId;
        public string WinStationName;
        public int State;
    }
}

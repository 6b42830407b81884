/*
 * Declares the registry key operations that RegistryUtility uses. Each opened or created subkey is
 * itself a wrapper that owns its key, so the caller disposes it, as RegistryUtility does with
 * using blocks.
 */
using Microsoft.Win32;
using System;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRegistryWrapper : IDisposable
    {
        /// <summary>The subkey, or null when it is missing.</summary>
        IRegistryWrapper OpenSubKey(string name, bool writable);
        IRegistryWrapper CreateSubKey(string name);
        object GetValue(string name);
        void SetValue(string name, object value, RegistryValueKind valueKind);
        void DeleteValue(string name, bool throwOnMissingValue);
    }
}

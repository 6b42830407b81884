/*
 * Implements IRegistryWrapper over a Microsoft.Win32 RegistryKey, starting from the shared
 * LocalMachine root. Each opened or created subkey comes back as a new wrapper that owns its own
 * key.
 */
using Microsoft.Win32;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.MicrosoftWrappers
{
    public sealed class RegistryWrapper : IRegistryWrapper
    {
        public static readonly IRegistryWrapper LocalMachine = new RegistryWrapper(Registry.LocalMachine);

        private readonly RegistryKey _key;

        private RegistryWrapper(RegistryKey key)
        {
            _key = key;
        }

        public IRegistryWrapper OpenSubKey(string name, bool writable)
        {
            var subKey = _key.OpenSubKey(name, writable);
            // A missing subkey gives null instead of a wrapper around null, which RegistryUtility
            // relies on through its null-conditional calls.
            return subKey == null ? null : new RegistryWrapper(subKey);
        }

        public IRegistryWrapper CreateSubKey(string name)
        {
            // CreateSubKey opens an existing key with write access, so SetValue works on the
            // result whether or not the key was new.
            return new RegistryWrapper(_key.CreateSubKey(name));
        }

        public object GetValue(string name)
        {
            return _key.GetValue(name);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            _key.SetValue(name, value, valueKind);
        }

        public void DeleteValue(string name, bool throwOnMissingValue)
        {
            _key.DeleteValue(name, throwOnMissingValue);
        }

        public void Dispose()
        {
            _key.Dispose();
        }
    }
}

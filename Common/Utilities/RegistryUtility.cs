/*
 * Reads and deletes registry values through IRegistryWrapper and disposes every key it opens.
 * Paths are joined as basePath\keyName. Plain values come back as strings, and DPAPI-protected
 * binary values are decrypted with the entropy that GetOrGenerateEntropy keeps under the value
 * name Entropy.
 */
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Security;
using Torritix.Remediation.Agent.Common.Interfaces;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    public class RegistryUtility : IRegistryUtility
    {
        private const string EntropyValueName = "Entropy";
        private const int EntropyLength = 32;
        private readonly IRegistryWrapper _registry;
        private readonly DPAPIManager _dpapiManager;

        public RegistryUtility(IRegistryWrapper registry, DPAPIManager dpapiManager)
        {
            _registry = registry;
            _dpapiManager = dpapiManager;
        }

        public string RetrieveRegistryValue(string keyName, string valueName, string basePath)
        {
            // A missing key or value gives null; any other value goes through ToString, so a DWORD
            // 5 gives "5".
            return GetValue(basePath + @"\" + keyName, valueName)?.ToString();
        }

        public void DeleteRegistryKeys(string keyPath, params string[] valueNames)
        {
            using (var key = _registry.OpenSubKey(keyPath, true))
            {
                foreach (var valueName in valueNames)
                {
                    // A missing key skips every name, and false keeps DeleteValue from throwing on
                    // a missing value.
                    key?.DeleteValue(valueName, false);
                }
            }
        }

        public SecureByteArray GetOrGenerateEntropy(string keyPath)
        {
            // A value of a non-binary type counts as missing and is overwritten below.
            if (GetValue(keyPath, EntropyValueName) is byte[] entropy)
            {
                return new SecureByteArray(entropy);
            }

            entropy = new byte[EntropyLength];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(entropy);
            }

            // Opens the key if it already exists, so the 32 random bytes are written without
            // touching its other values.
            using (var key = _registry.CreateSubKey(keyPath))
            {
                key.SetValue(EntropyValueName, entropy, RegistryValueKind.Binary);
            }

            return new SecureByteArray(entropy);
        }

        public string RetrieveEncryptedRegistryValue(string keyName, string valueName, string basePath, SecureByteArray entropy)
        {
            if (!(GetValue(basePath + @"\" + keyName, valueName) is byte[] encrypted))
            {
                return null;
            }

            // The decrypted bytes are read as UTF-8 text.
            return Encoding.UTF8.GetString(_dpapiManager.Decrypt(encrypted, entropy));
        }

        private object GetValue(string keyPath, string valueName)
        {
            using (var key = _registry.OpenSubKey(keyPath, false))
            {
                return key?.GetValue(valueName);
            }
        }
    }
}

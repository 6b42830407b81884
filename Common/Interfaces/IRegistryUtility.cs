using Torritix.Client.Framework.Security;

namespace Torritix.Remediation.Agent.Common.Interfaces
{
    public interface IRegistryUtility
    {
        /// <summary>The value of key basePath\keyName as a string; null when the key or value is missing.</summary>
        string RetrieveRegistryValue(string keyName, string valueName, string basePath);
        /// <summary>Deletes those values of the key; a missing one is no error.</summary>
        void DeleteRegistryKeys(string keyPath, params string[] valueNames);
        /// <summary>The key's Entropy value; new random bytes, stored there, when it is missing.</summary>
        SecureByteArray GetOrGenerateEntropy(string keyPath);
        /// <summary>The DPAPI-encrypted value of key basePath\keyName as text; null when missing.</summary>
        string RetrieveEncryptedRegistryValue(string keyName, string valueName, string basePath, SecureByteArray entropy);
    }
}

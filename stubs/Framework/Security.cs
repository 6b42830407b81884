// The agent framework's security helpers, written here because the framework can't be had; they
// do the real work, over ProtectedData (DPAPI, which Mono implements).
using System;
using System.Security.Cryptography;

namespace Torritix.Client.Framework.Security
{
    /// <summary>Holds bytes and clears them when disposed.</summary>
    public sealed class SecureByteArray : IDisposable
    {
        public SecureByteArray(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public void Dispose()
        {
            Array.Clear(Bytes, 0, Bytes.Length);
        }
    }

    public class DPAPIManager
    {
        public byte[] Decrypt(byte[] encrypted, SecureByteArray entropy)
        {
            return ProtectedData.Unprotect(encrypted, entropy.Bytes, DataProtectionScope.LocalMachine);
        }
    }
}

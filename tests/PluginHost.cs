/*
 * Gives each test an agent of its own: a fresh key under HKLM, a random temp data directory and a
 * StringWriter log, with a Receiver already added so it records what the plugin hands out. Tests
 * write or read the Install BaseUri and Tenant Registered values through the host, then call
 * Start, which builds a StartupPlugin over that agent, adds it and starts it. Repeated Start calls
 * make new plugins that share the same registry key, directory and log. Dispose removes both the
 * key tree and the directory.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Interfaces;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Plugin.Startup;

namespace Startup.Tests
{
    /// <summary>An agent with a registry path, a data directory and a log of one test's own, and a receiving plugin.</summary>
    internal sealed class PluginHost : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each host gets a key path apart
        /// from other tests'.
        /// </summary>
        public readonly string RegistryPath = @"SOFTWARE\Torritix\Tests\" + Guid.NewGuid().ToString("N");
        public readonly string DataDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public readonly StringWriter Log = new StringWriter();
        public readonly Receiver Receiver = new Receiver();
        public readonly Agent Agent;

        public PluginHost()
        {
            Agent = new Agent(DataDirectory, RegistryPath, Log);
            Agent.AddPlugin(Receiver);
        }

        /// <summary>
        /// The plugin's SQLite cache under the data directory; tests overwrite it to check
        /// recovery.
        /// </summary>
        public string CacheFile => Path.Combine(DataDirectory, "Startup", "startup_cache.sqlite");

        public string RegistryBaseUri
        {
            // With null as the default, this reads null when the key or value is absent, which
            // tests use to see that the plugin deleted BaseUri.
            get => (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + RegistryPath + @"\Install", "BaseUri", null);
            set => Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegistryPath + @"\Install", "BaseUri", value);
        }

        /// <summary>Writes the Registered value as device registration does: DPAPI with the key's Entropy.</summary>
        public void WriteRegistered(string text)
        {
            // The entropy is stored beside the ciphertext so DPAPIManager.Decrypt can unprotect
            // it; both sides use LocalMachine scope.
            var entropy = new byte[] { 7, 1, 9, 3 };
            var encrypted = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), entropy, DataProtectionScope.LocalMachine);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegistryPath + @"\Tenant", "Entropy", entropy, RegistryValueKind.Binary);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + RegistryPath + @"\Tenant", "Registered", encrypted, RegistryValueKind.Binary);
        }

        public StartupPlugin Start()
        {
            // The plugin is added to the agent before OnStartPlugin, and each call builds a new
            // plugin over the same host state.
            var plugin = new StartupPlugin(Agent);
            Agent.AddPlugin(plugin);
            plugin.OnStartPlugin();
            return plugin;
        }

        public void Dispose()
        {
            // Passing false lets cleanup run even when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(RegistryPath, false);
            if (Directory.Exists(DataDirectory))
            {
                Directory.Delete(DataDirectory, true);
            }
        }
    }

    /// <summary>
    /// Records startup and power callbacks in arrival order so tests can compare exact sequences.
    /// </summary>
    internal sealed class Receiver : IFrameworkPlugin, IStartupEventSubscriber, IReceivesPowerStateNotifications
    {
        public readonly List<StartupCompletedEventArgs> Startups = new List<StartupCompletedEventArgs>();
        public readonly List<PowerStateNotificationType> PowerStates = new List<PowerStateNotificationType>();

        public void OnStartupComplete(object sender, StartupCompletedEventArgs args)
        {
            Startups.Add(args);
        }

        public void ReceivePowerStateNotification(PowerStateNotificationType notificationType)
        {
            PowerStates.Add(notificationType);
        }
    }
}

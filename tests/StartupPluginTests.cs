/*
 * xUnit tests that drive StartupPlugin through a PluginHost, which xUnit builds anew for each test
 * and disposes afterwards. They check that start hands every subscriber a REST adapter for the
 * base URI. They also cover how that URI moves from the registry into the SQLite cache, how the
 * DPAPI-protected Registered value sets DeviceRegistered, and how a corrupted cache is recovered.
 * Other tests cover which logon, session and power events are logged or forwarded, and that
 * stopping the plugin detaches it from them.
 */
using System;
using System.IO;
using System.Linq;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interop;
using Xunit;

namespace Startup.Tests
{
    public class StartupPluginTests : IDisposable
    {
        private const string BaseUri = "https://remediation.test/api/";
        private readonly PluginHost _host = new PluginHost();

        public void Dispose()
        {
            _host.Dispose();
        }

        [Fact]
        public void StartHandsEverySubscriberARestAdapterForTheRegistryBaseUri()
        {
            var second = new Receiver();
            _host.RegistryBaseUri = BaseUri;
            _host.Agent.AddPlugin(second);

            _host.Start();

            // Single also proves each receiver got exactly one notification.
            Assert.Equal(new Uri(BaseUri), _host.Receiver.Startups.Single().RestAdapter.BaseUri);
            Assert.Equal(new Uri(BaseUri), second.Startups.Single().RestAdapter.BaseUri);
        }

        /// <summary>
        /// With null the value stays unset and is logged as invalid; "remediation.test" is a
        /// relative URI, so it is still cached but yields no adapter.
        /// </summary>
        [Theory]
        [InlineData(null, "Remediation Base URI is invalid")]
        [InlineData("remediation.test", "Inserted base uri into the database")]
        public void StartWithoutAnAbsoluteBaseUriCallsNoSubscriber(string registryBaseUri, string logged)
        {
            if (registryBaseUri != null)
            {
                _host.RegistryBaseUri = registryBaseUri;
            }

            _host.Start();

            Assert.Empty(_host.Receiver.Startups);
            Assert.Contains(logged, _host.Log.ToString());
            Assert.Contains("Failed to provision the necessary Remediation utilities", _host.Log.ToString());
        }

        [Fact]
        public void LogonAndSessionChangesAreLoggedOnlyWhileThePluginRuns()
        {
            var plugin = _host.Start();
            RaiseLogonAndRemoteConnect();
            Assert.Contains(@"User: CORP\alice", _host.Log.ToString());
            Assert.Contains("[Session 5] - Remote Desktop Connected", _host.Log.ToString());

            // After stop the log is cleared and the same events are raised again; the absence of
            // the handler names shows the plugin unregistered.
            plugin.OnStopPlugin();
            _host.Log.GetStringBuilder().Clear();
            RaiseLogonAndRemoteConnect();

            Assert.DoesNotContain("OnUserLogonEvent", _host.Log.ToString());
            Assert.DoesNotContain("OnSessionChangeEvent", _host.Log.ToString());
        }

        [Fact]
        public void RegistryBaseUriIsCachedThenDeletedAndWinsOverTheCache()
        {
            _host.RegistryBaseUri = BaseUri;
            // The first start reads the registry, caches the URI and deletes the value; the second
            // has no registry value and falls back to the cache; the third finds a new registry
            // value, which beats the cache, giving the three URIs below.
            _host.Start().OnStopPlugin();
            Assert.Null(_host.RegistryBaseUri);

            _host.Start().OnStopPlugin();
            _host.RegistryBaseUri = "https://other.test/";
            _host.Start().OnStopPlugin();

            Assert.Equal(new[] { BaseUri, BaseUri, "https://other.test/" }, _host.Receiver.Startups.Select(args => args.RestAdapter.BaseUri.ToString()));
        }

        /// <summary>
        /// Only "True" marks the device registered; a missing value or any other text such as "yes"
        /// gives false.
        /// </summary>
        [Theory]
        [InlineData("True", true)]
        [InlineData(null, false)]
        [InlineData("yes", false)]
        public void RegisteredValueSetsDeviceRegistered(string registered, bool deviceRegistered)
        {
            _host.RegistryBaseUri = BaseUri;
            if (registered != null)
            {
                _host.WriteRegistered(registered);
            }

            _host.Start();

            Assert.Equal(deviceRegistered, _host.Receiver.Startups.Single().DeviceRegistered);
        }

        [Theory]
        [InlineData("backup", BaseUri)]
        [InlineData("none", null)]
        [InlineData("corrupted", null)]
        public void CorruptedCacheIsReplacedByASoundBackupElseStartsEmpty(string backup, string expectedBaseUri)
        {
            var backupFile = Path.Combine(Path.GetDirectoryName(_host.CacheFile), "startup_cache_backup.sqlite");
            _host.RegistryBaseUri = BaseUri;
            _host.Start().OnStopPlugin();
            // The backup is taken at start, so the second start backs up the cached URI.
            _host.Start().OnStopPlugin();
            _host.Receiver.Startups.Clear();
            _host.Log.GetStringBuilder().Clear();
            // 4096 'x' characters are not a valid SQLite file, which forces recovery; the backup
            // is then kept, deleted, or replaced by the same garbage.
            File.WriteAllText(_host.CacheFile, new string('x', 4096));
            if (backup == "none")
            {
                File.Delete(backupFile);
            }
            else if (backup == "corrupted")
            {
                File.Copy(_host.CacheFile, backupFile, true);
            }

            _host.Start();

            // A sound backup restores the cached URI; with none, or a corrupt one, the plugin
            // starts with an empty cache and notifies no subscriber.
            Assert.Equal(expectedBaseUri, _host.Receiver.Startups.SingleOrDefault()?.RestAdapter.BaseUri.ToString());
            Assert.Contains(expectedBaseUri == null ? "Remediation Base URI is not cached" : "Database file successfully recovered", _host.Log.ToString());
        }

        [Fact]
        public void MonitorOffAndOnAreForwardedAsStandbyChangesAndNothingElse()
        {
            _host.Start();

            // Setting-change data 0 and 1 reach the receiver as EnterStandby and ExitStandby; 2
            // and the suspend event forward nothing, and the suspend event is only logged.
            PowerEventTrigger.Raise(NativeMethods.PBT_POWERSETTINGCHANGE, 0);
            PowerEventTrigger.Raise(NativeMethods.PBT_POWERSETTINGCHANGE, 1);
            PowerEventTrigger.Raise(NativeMethods.PBT_POWERSETTINGCHANGE, 2);
            PowerEventTrigger.Raise(NativeMethods.PBT_APMSUSPEND, 0);

            Assert.Equal(new[] { PowerStateNotificationType.EnterStandby, PowerStateNotificationType.ExitStandby }, _host.Receiver.PowerStates.ToArray());
            Assert.Contains("System is suspending operation", _host.Log.ToString());
        }

        [Fact]
        public void AfterStopThePowerTriggerReachesNothing()
        {
            var plugin = _host.Start();
            plugin.OnStopPlugin();
            // A second stop must not throw.
            plugin.OnStopPlugin();
            _host.Log.GetStringBuilder().Clear();

            PowerEventTrigger.Raise(NativeMethods.PBT_POWERSETTINGCHANGE, 0);
            PowerEventTrigger.Raise(NativeMethods.PBT_APMSUSPEND, 0);

            Assert.Empty(_host.Receiver.PowerStates);
            Assert.DoesNotContain("PowerStateChangeCallback", _host.Log.ToString());
        }

        /// <summary>
        /// Raises a logon for CORP\alice and a remote connect in session 5 through the agent's
        /// event ids, the events the plugin's handlers log.
        /// </summary>
        private void RaiseLogonAndRemoteConnect()
        {
            _host.Agent.RaiseEvent("{13715602-6BA0-4FB0-B71C-5BC5318DCB92}", new UserLogonEventArgs { EventName = "UserLogon", Domain = "CORP", UserName = "alice" });
            _host.Agent.RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", new SessionChangeEventArgs { Description = new SessionChangeDescription { SessionId = 5, Reason = SessionChangeEventType.RemoteConnect } });
        }
    }
}

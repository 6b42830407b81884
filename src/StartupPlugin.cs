/*
 * Starts and stops the remediation agent's startup stage. On start, the plugin registers for
 * power, logon and session notifications. It then reads the base URI and the device-registered
 * flag from the registry, opens the SQLite startup cache (recovering or recreating it if it is
 * corrupt), and settles on a remediation base URI. Finally it raises StartupComplete with a REST
 * provider aimed at that URI. The order matters: ReadRegistryValues fills _baseUri and
 * _deviceRegistered, and CreateSqliteDb sets _startupCacheDbMgr, before LoadBaseUriFromDb and
 * NotifyStartupComplete read them. OnStopPlugin reverses the registrations. Monitor power changes
 * reported by the native callback are passed on to plugins that implement
 * IReceivesPowerStateNotifications.
 */
using SQLite;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Client.Framework.Security;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.MicrosoftWrappers;
using Torritix.Remediation.Agent.Common.Interop;
using Torritix.Remediation.Agent.Common.RestProvider;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using Torritix.Remediation.Agent.Common.Utilities;
using Torritix.Remediation.Agent.Plugin.Startup.RestDataModel;
using Torritix.Remediation.SQLiteWrapper.Implementations;
using Torritix.Remediation.SQLiteWrapper.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;

namespace Torritix.Remediation.Agent.Plugin.Startup
{
    [SuppressMessage("Microsoft.MSInternal", "CA904:DeclareTypesInMicrosoftOrSystemNamespace", Justification = "DCF Required"), SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Needs review"), SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Sonar6525_Plugin - Unable to implement the IDisposable here due to singleton pattern implementation"), Plugin("{2A8F20A0-E85C-4182-95D1-C3777661444A}", PluginName, Version = PluginVersion)]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Plugin")]
    public sealed partial class StartupPlugin : IAgentPlugin, IFrameworkPlugin
    {
        #region Plugin info - must match entry in plugin manifest file
        /// <summary>
        /// The GUID here is the same string used in the Plugin attribute and as the prefix of the
        /// cache row key built in OnStartPlugin.
        /// </summary>
        private static readonly AgentPluginInfo AgentPluginInfo = new AgentPluginInfo
        {
            PluginGuid = new Guid("{2A8F20A0-E85C-4182-95D1-C3777661444A}"),
            PluginName = PluginName,
            PluginDescription = Resources.StartupPluginDescription,
            PluginVersion = PluginVersion
        };
        #endregion

        private const string PluginName = "Startup Plugin";
        private const string PluginVersion = "1.0";
        public const string PluginLogId = "STARTUP";
        private readonly IAgent _agent;
        private readonly ILog _log;
        /// <summary>
        /// Serves both as the subkey under RegPathAppProduct that holds the DPAPI entropy and as
        /// the key name passed when reading the encrypted Registered value.
        /// </summary>
        private const string _TenantRegKeyName = "Tenant";
        private string _remediationBaseUri;
        /// <summary>
        /// Only its PowerSetting member is used; it is passed by reference when registering for
        /// power-setting notifications.
        /// </summary>
        private POWERBROADCAST_SETTING powerBrodcastSettings;
        /// <summary>
        /// A zero handle means "not registered". OnStopPlugin unregisters only non-zero handles and
        /// then resets them to zero, so a repeated stop makes no second unregister call.
        /// </summary>
        private IntPtr powerSuspendResumeRegistrationHandle = IntPtr.Zero;
        private IntPtr powerSettingRegistrationHandle = IntPtr.Zero;
        /// <summary>
        /// Holds the callback delegate handed to both native registrations. Keeping it in a field
        /// keeps the delegate referenced while native code may still call it.
        /// </summary>
        private DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS powerRegistrationParams;
        /// <summary>
        /// Raw base URI read from the registry by ReadRegistryValues. It is empty or null when the
        /// registry has no entry.
        /// </summary>
        private string _baseUri;
        /// <summary>
        /// True only when the decrypted Registered value parses as a boolean true; every other
        /// outcome leaves it false.
        /// </summary>
        private bool _deviceRegistered;
        /// <summary>
        /// NotifyStartupComplete invokes this directly, so a handler must already be attached when
        /// OnStartPlugin reaches that call. OnStopPlugin clears it.
        /// </summary>
        private event EventHandler<StartupCompletedEventArgs> StartupComplete;
        private readonly object _syncObj = new object();
        /// <summary>
        /// Cancelled and disposed by OnStopPlugin; OnStartPlugin checks it once, before any
        /// registration.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;
        private IBackupAndRecovery _backupAndRecovery;
        private IRegistryWrapper _registryWrapper;
        private IRegistryUtility RegUtility;

        private IRemediationNativeMethods _remediationNativeMethods;
        private ISQLiteDbMgrFactory _dbMgrFactory;
        /// <summary>
        /// Assigned by CreateSqliteDb, which may replace it after a recovery; it stays null until
        /// that runs, and OnStopPlugin closes it if set.
        /// </summary>
        private ISQLiteDbMgr _startupCacheDbMgr;
        private readonly IDirectoryWrapper DirectoryWrapper;
        private const string PluginDataStoreName = "Startup";
        private readonly string StartupCacheDbFolder;

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs review"), SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Sonar6525_Plugin - Unable to implement the IDisposable here due to singleton pattern implementation")]
        public StartupPlugin(IAgent agent)
        {
            try
            {
                // Fields are assigned in this order; if one step throws, the later readonly fields
                // keep their default values and the exception is only logged.
                _agent = agent;
                _log = _agent.CreateLogger(PluginLogId, _agent.GetType());
                _tokenSource = new CancellationTokenSource();
                _registryWrapper = RegistryWrapper.LocalMachine;
                RegUtility = new RegistryUtility(_registryWrapper, new DPAPIManager());
                _remediationNativeMethods = RemediationNativeMethods.Instance;
                DirectoryWrapper = new DirectoryWrapper();
                _dbMgrFactory = new SQLiteDbMgrFactory();
                // The folder and the "startup_cache" name are shared with CreateSqliteDb, so
                // backup/recovery and the live cache refer to the same database file.
                StartupCacheDbFolder = Path.Combine(_agent.AgentDataDirectory, PluginDataStoreName);
                _backupAndRecovery = new BackupAndRecovery(StartupCacheDbFolder, "startup_cache", "StartupPlugin", _log, _dbMgrFactory, new SystemThreadingTimerFactory());
            }
            catch (Exception exception)
            {
                _log.Error("StartupPlugin: " + exception.Message);
            }
        }

        #region Implementation of IAgentPlugin
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return AgentPluginInfo;
        }

        /// <summary>
        ///     Called when the Agent is being started. Runtime state is not initialized at the time of the start.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "By design")]
        public void OnStartPlugin()
        {
            // Set when the cache holds no base URI; it is used only to log a warning when the
            // registry also has none.
            var isEntryAdded = false;
            BaseUriDBO baseUriObj = null;

            try
            {
                _log.Info("Starting...");
                // Throws if OnStopPlugin has already cancelled; the filtered catch below treats
                // that as a quiet cancellation.
                _tokenSource.Token.ThrowIfCancellationRequested();

                // The same parameter block, with one callback, is used for both the power-setting
                // and the suspend/resume registrations.
                powerRegistrationParams = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
                {
                    Callback = PowerStateChangeCallback,
                    Context = IntPtr.Zero
                };

                _log.Debug("Power notifications...");
                // Windows message WM_POWERBROADCAST PBT_POWERSETTINGCHANGE to register for POWERBROADCAST_SETTING
                powerSettingRegistrationHandle = _remediationNativeMethods.PowerSettingRegisterNotification(_log, ref powerRegistrationParams, ref powerBrodcastSettings.PowerSetting);
                powerSuspendResumeRegistrationHandle = _remediationNativeMethods.PowerRegisterSuspendResumeNotification(_log, ref powerRegistrationParams);

                // A failed registration is logged but does not stop startup; the zero handle is
                // simply skipped at stop time.
                if (powerSuspendResumeRegistrationHandle == IntPtr.Zero ||
                    powerSettingRegistrationHandle == IntPtr.Zero)
                {
                    _log.Error("Failed to register for power state changes!");
                }
                else
                {
                    _log.Debug($"Power suspend/resume notification registration handle: {powerSuspendResumeRegistrationHandle}");
                    _log.Debug($"Power setting notification registration handle: {powerSettingRegistrationHandle}");
                }

                // These event IDs and handlers must match the UnregisterForEvent calls in
                // OnStopPlugin exactly, or the handlers stay attached after stop.
                _agent.RegisterForEvent("{13715602-6BA0-4FB0-B71C-5BC5318DCB92}", OnUserLogonEvent);
                _agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);

                RegisterStartupEventSubscribers();
                var startupCompleteArg = new StartupCompletedEventArgs();
                // The row key is this plugin's GUID followed by the resource suffix; being a fixed
                // primary key, UpdateOrInsert keeps a single row for it.
                var BaseUriIdentifier = "{2A8F20A0-E85C-4182-95D1-C3777661444A}" + Resources.BaseUriIdentifier;

                // ReadRegistryValues must run first to fill _baseUri. CreateSqliteDb must precede
                // LoadBaseUriFromDb, which returns an empty string while _startupCacheDbMgr is
                // null.
                ReadRegistryValues();
                CreateSqliteDb();
                _backupAndRecovery.InitBackup();

                _remediationBaseUri = LoadBaseUriFromDb();
                if (string.IsNullOrWhiteSpace(_remediationBaseUri))
                {
                    _log.Info("Remediation Base URI is not cached");
                    isEntryAdded = true;
                }

                // A registry value always takes precedence over the cached one.
                if (!string.IsNullOrWhiteSpace(_baseUri))
                {
                    _remediationBaseUri = _baseUri;
                    baseUriObj = new BaseUriDBO()
                    {
                        PluginIdentifier = BaseUriIdentifier,
                        CachedBaseUri = _remediationBaseUri
                    };
                    // Only after a successful write is the registry copy deleted, so a later start
                    // reads the URI from the cache. On failure the registry entry remains and the
                    // write is retried on the next start.
                    if (_startupCacheDbMgr.UpdateOrInsert(baseUriObj))
                    {
                        _log.Trace("OnStartPlugin Inserted base uri into the database.");
                        RegUtility.DeleteRegistryKeys(Path.Combine(
                            _agent.RegPathAppProduct, Resources.RegistryKeyInstall),
                        Resources.BaseUriIdentifier);
                    }
                    else
                    {
                        _log.Warning("OnStartPlugin Unable to update or insert Base Uri in the database.");
                    }
                }
                else if (isEntryAdded)
                {
                    _log.Warning("Remediation Base URI was not present in the registry");
                }

                // An empty or null URI is only logged here. It still reaches
                // NotifyStartupComplete, where the Uri constructor throws and the general catch
                // below logs it, so StartupComplete is not raised.
                if (string.IsNullOrWhiteSpace(_remediationBaseUri))
                {
                    _log.Error("Remediation Base URI is invalid");
                }

                if (_deviceRegistered)
                {
                    startupCompleteArg.DeviceRegistered = true;
                }

                NotifyStartupComplete(startupCompleteArg);
                _log.Trace("OnStartPlugin: Startup complete.");
            }
            catch (OperationCanceledException exception) when (exception.CancellationToken == _tokenSource.Token)
            {
                _log.Trace("OnStartPlugin: Cancelled.");
            }
            catch (Exception exception)
            {
                _log.Error("OnStartPlugin: Failed to provision the necessary Remediation utilities.");
                _log.Trace(exception, null);
            }
        }

        private void CreateSqliteDb()
        {
            // The folder has to exist before the factory opens a database file inside it.
            if (!DirectoryWrapper.Exists(StartupCacheDbFolder))
            {
                _log.Trace("CreateSqliteDb - Creating startup database folder...");
                DirectoryWrapper.CreateDirectory(StartupCacheDbFolder);
            }

            _log.Trace("CreateSqliteDb - Creating startup database...");
            _startupCacheDbMgr = _dbMgrFactory.CreateInstance(StartupCacheDbFolder, "startup_cache");

            // On a failed check the handle is closed, and the file is either recovered or deleted.
            // A new instance is then opened, so in both cases the manager points at a usable file,
            // the recovered one or a fresh empty one.
            if (!_startupCacheDbMgr.IntegrityCheck())
            {
                // Close the startup_cache.sqlite file for _backupAndRecovery.RecoverDatabase() to able to rename the corrupted file.
                _startupCacheDbMgr.CloseDb();
                _log.Info("CreateSqliteDb - Database file is corrupted starting recovery..");
                if (_backupAndRecovery.RecoverDatabase())
                {
                    _log.Trace("CreateSqliteDb - Database file successfully recovered.");
                }
                else
                {
                    _log.Trace("CreateSqliteDb - Database recovery failed, deleting existing file and will create new database.");
                    // File.Delete does not throw when the file is already absent. The name is the
                    // factory's database name with the ".sqlite" extension.
                    File.Delete(Path.Combine(StartupCacheDbFolder, "startup_cache.sqlite"));
                }

                _startupCacheDbMgr = _dbMgrFactory.CreateInstance(StartupCacheDbFolder, "startup_cache");
            }

            _log.Trace("CreateSqliteDb - Creating startup database tables...");
            // The table has to be in place before LoadBaseUriFromDb queries it. The column listing
            // that follows is for logging only.
            _startupCacheDbMgr.CreateTable<BaseUriDBO>();
            var baseUriTableInfo = _startupCacheDbMgr.GetTableInfo(nameof(BaseUriDBO));
            foreach (var column in baseUriTableInfo)
            {
                _log.Trace("CreateSqliteDb Found existing table for Startup, Column Name: " + column.Name);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs review")]
        private string LoadBaseUriFromDb()
        {
            // An empty string, rather than null, is returned when there is no manager, no table or
            // no rows.
            string returnValue = "";
            if (_startupCacheDbMgr == null)
            {
                return returnValue;
            }

            ITableQueryWrapper<BaseUriDBO> baseUrisTable = _startupCacheDbMgr.Table<BaseUriDBO>();
            if (baseUrisTable != null)
            {
                // The loop keeps the last row's value. With rows A then B, B is returned; with the
                // single fixed key written in OnStartPlugin, there is normally one row. A stored
                // null CachedBaseUri is returned as null.
                foreach (var cachedBaseUri in baseUrisTable.ToList())
                {
                    returnValue = cachedBaseUri.CachedBaseUri;
                }
            }

            return returnValue;
        }

        /// <summary>
        ///     Called when the Agent is being stopped. Communicates to all threads that the plugin worker is to be stopped.
        /// </summary>
        public void OnStopPlugin()
        {
            _log.Info("Stopping...");

            // In case the plugin is stopped whilst waiting on threads, signal them to exit. A second stop
            // skips this, because the first one has already cancelled and disposed the source.
            if (!_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
            }

            // Removes every StartupComplete handler so that no subscriber references remain after
            // stop.
            StartupComplete = null;

            // The handle is reset after each attempt, whether or not the unregister succeeded.
            if (powerSettingRegistrationHandle != IntPtr.Zero)
            {
                if (!_remediationNativeMethods.PowerSettingUnregisterNotification(_log, powerSettingRegistrationHandle))
                {
                    _log.Info("Failed to unregister power setting notifications");
                }

                powerSettingRegistrationHandle = IntPtr.Zero;
            }

            if (powerSuspendResumeRegistrationHandle != IntPtr.Zero)
            {
                if (!_remediationNativeMethods.PowerUnregisterSuspendResumeNotification(_log, powerSuspendResumeRegistrationHandle))
                {
                    _log.Info("Failed to unregister power suspend resume notifications");
                }

                powerSuspendResumeRegistrationHandle = IntPtr.Zero;
            }

            // Same IDs and handlers as in OnStartPlugin, so the exact delegates registered there
            // are removed.
            _agent.UnregisterForEvent("{13715602-6BA0-4FB0-B71C-5BC5318DCB92}", OnUserLogonEvent);
            _agent.UnregisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);

            if (_startupCacheDbMgr != null)
            {
                _startupCacheDbMgr.CloseDb();
            }

            // Disposed last, after every use of the token source in this method.
            _tokenSource.Dispose();

            _log.Info("Stopped.");
        }
        #endregion

        /// <summary>
        ///     Reads the registry for Remediation's configuration values to use.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs review")]
        private void ReadRegistryValues()
        {
            try
            {
                // Reads the BaseUriIdentifier value under RegPathAppProduct\RegistryKeyInstall,
                // the same location that OnStartPlugin later deletes once the URI is cached.
                _baseUri = RegUtility.RetrieveRegistryValue(
                    Resources.RegistryKeyInstall,
                    Resources.BaseUriIdentifier,
                    _agent.RegPathAppProduct);

                if (String.IsNullOrWhiteSpace(_baseUri))
                {
                    _log.Trace("Remediation Base URI is not present in the registry");
                }

                var registrationKeyPath = Path.Combine(
                    _agent.RegPathAppProduct,
                    _TenantRegKeyName);

                // Obtain (or generate) entropy for DPAPI Remediation registry encryption/decryption for the "Registered" entry.
                SecureByteArray registryEntropy = RegUtility.GetOrGenerateEntropy(registrationKeyPath);
                // The Registered value is DPAPI-encrypted and is decrypted with the entropy kept
                // under the Tenant subkey.
                string isRegistered = RegUtility.RetrieveEncryptedRegistryValue(
                    _TenantRegKeyName,
                    Resources.DeviceRegisterIdentifier,
                    _agent.RegPathAppProduct,
                    registryEntropy);
                // Mapping: null or empty gives false; "True" or "false" (case-insensitive, via
                // bool.TryParse) give the matching value; text such as "yes" fails parsing and
                // gives false.
                if (string.IsNullOrEmpty(isRegistered))
                {
                    _deviceRegistered = false;
                }
                else
                {
                    bool returnValue;
                    if (bool.TryParse(isRegistered, out returnValue))
                    {
                        _deviceRegistered = returnValue;
                    }
                    else
                    {
                        _deviceRegistered = false;
                    }
                }
            }
            catch (Exception exception)
            {  // Catch-all, just in case other exceptions are thrown - don't want to allow it to bubble
                // Whatever was assigned before the exception stays in place. For example, if the
                // entropy lookup throws, _baseUri is already set and _deviceRegistered keeps its
                // prior value. Startup then continues.
                const string MethodNameConst = nameof(ReadRegistryValues);
                _log.Error(MethodNameConst + " - " + exception.Message);
                _log.Trace($"{MethodNameConst} - {exception}");
            }
        }

        /// <summary>
        ///     Raises the <see cref="StartupComplete" /> event.
        /// </summary>
        /// <param name="args">The event arguments for this event.</param>
        private void NotifyStartupComplete(StartupCompletedEventArgs args)
        {
            // Each call builds a new provider with its own "REST" logger; the provider is handed
            // to subscribers through the event args.
            var restProvider = new RemediationRestProvider(_agent,
                _agent.CreateLogger("REST", _agent.GetType()));

            // The Uri constructor throws for an empty, null or relative string, so the base URI
            // must be absolute at this point.
            restProvider.BaseUri = new Uri(_remediationBaseUri);

            args.RestAdapter = restProvider;
            _log.Info("NotifyStartupComplete: Base uri is " + _remediationBaseUri);
            // Handlers run synchronously on the calling thread, and any exception they throw
            // reaches OnStartPlugin's general catch.
            StartupComplete(this, args);
        }

        #region Session Change Events

        /// <summary>
        ///     OnSessionChangeEvent is an event raised by the client DCF library for
        ///     users remotely connecting and disconnecting to the Spark Client instance.
        ///     (e.g., someone remote desktops onto the client machine).  We filter these
        ///     events at the event generation level, pushing only connect and disconnect events.
        ///     Remote desktop events for Logon/Logoff are not passed up.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="eventManagerArgs">Event arguments for the event vectoring this method.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs review")]
        private void OnSessionChangeEvent(object sender, EventManagerArgs eventManagerArgs)
        {
            // Log the event being handled
            if (eventManagerArgs is SessionChangeEventArgs sessionChangeArgs)
            {
                // Other argument types are ignored. Every session change gets this log line, and
                // only RemoteConnect and RemoteDisconnect add a second one.
                _log.Info(
                    $"{nameof(OnSessionChangeEvent)} - [Session {sessionChangeArgs.Description.SessionId}] Change Reason: {sessionChangeArgs.Description.Reason}");
                try
                {
                    switch (sessionChangeArgs.Description.Reason)
                    {
                        case SessionChangeEventType.RemoteConnect:
                            _log.Info(
                                $"{nameof(OnSessionChangeEvent)} [Session {sessionChangeArgs.Description.SessionId}] - Remote Desktop Connected");
                            break;
                        case SessionChangeEventType.RemoteDisconnect:
                            _log.Info(
                                $"{nameof(OnSessionChangeEvent)} - [Session {sessionChangeArgs.Description.SessionId}] Remote Desktop Disconnected");
                            break;
                    }
                }
                catch (Exception exception)
                {
                    _log?.Error("OnSessionChangeEvent - " + exception.Message);
                }
            }
        }
        #endregion

        /// <summary>
        ///     OnUserLogonEvent is an event raised by the client DCF library for
        ///     user logons to the Spark Client instance.  We do not filter on
        ///     this event as there are no conflicts with remote logons.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="eventManagerArgs">Event arguments for the event vectoring this method.</param>
        private void OnUserLogonEvent(object sender, EventManagerArgs eventManagerArgs)
        {
            // Only logs the logon; nothing else is done with it.
            if (eventManagerArgs is UserLogonEventArgs userLogonArgs)
            {
                _log.Trace($"{nameof(OnUserLogonEvent)} - [User Logon] User: {userLogonArgs.Domain}\\{userLogonArgs.UserName}, Event: {eventManagerArgs.EventName}");
            }
        }

        /// <summary>
        /// PowerStateChangeCallback_Delegate
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="type">type</param>
        /// <param name="setting"> Power settings to receive notifications</param>
        /// <returns>return code</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs Review")]
        private int PowerStateChangeCallback(IntPtr context, int type, IntPtr setting)
        {
            try
            {
                // Only PBT_POWERSETTINGCHANGE leads to further work; suspend, resume and
                // status-change messages are only logged.
                switch (type)
                {
                    case NativeMethods.PBT_APMPOWERSTATUSCHANGE:
                        _log.Trace("PowerStateChangeCallback: Power status has changed");
                        break;

                    case NativeMethods.PBT_APMRESUMEAUTOMATIC:
                        _log.Trace("PowerStateChangeCallback: Operation is resuming automatically from a low-power state. This message is sent every time the system resumes.");
                        break;

                    case NativeMethods.PBT_APMRESUMESUSPEND:
                        _log.Trace("PowerStateChangeCallback: Operation is resuming from a low-power state. This message is sent after PBT_APMRESUMEAUTOMATIC if the resume is triggered by user input, such as pressing a key.");
                        break;

                    case NativeMethods.PBT_APMSUSPEND:
                        _log.Trace("PowerStateChangeCallback: System is suspending operation...");
                        break;

                    case NativeMethods.PBT_POWERSETTINGCHANGE:
                        _log.Trace("PowerStateChangeCallback: A power setting change event has been received");
                        // The setting pointer is copied into a managed POWERBROADCAST_SETTING
                        // before it is dispatched.
                        PowerStatusChange(Marshal.PtrToStructure<POWERBROADCAST_SETTING>(setting));
                        break;

                    default:
                        _log.Trace($"{nameof(PowerStateChangeCallback)}: Unknown change type: {type}");
                        break;
                }
            }
            catch (Exception exception)
            {
                // Catch-all, Just incase, for not allowing bubble-up of exceptions
                _log.Error("PowerStateChangeCallback " + exception.Message);
            }

            // Always returns 0, and the catch above keeps exceptions from crossing back into the
            // native caller.
            return 0;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needs Review")]
        private void PowerStatusChange(POWERBROADCAST_SETTING ps)
        {
            // The remote-session check happens first, because forwarding stops whenever remote
            // logon sessions are present.
            var sessionsArePresent = _remediationNativeMethods.RemoteLogonSessionsArePresent(_log);

            try
            {
                List<IFrameworkPlugin> powerStateReceivingPlugins = null;

                if (_agent != null)
                {
                    powerStateReceivingPlugins =
                        _agent.FindPluginsByType(typeof(IReceivesPowerStateNotifications));

                    // A null list means there is no one to notify, so the method returns before
                    // any checks on the setting.
                    if (powerStateReceivingPlugins == null)
                    {
                        _log.Debug("PowerStatusChange plugin is null");
                        return;
                    }
                }

                if (sessionsArePresent)
                {
                    _log.Trace("PowerStatusChange: Remote desktop is active.");

                    return; // Remote users don't control the time to sleep (coupled with when the system suspends)
                }

                // Only the monitor-power setting is acted on. Data 0 and 1 are cast directly to
                // PowerStateNotificationType, and any other Data value is ignored. For example,
                // Data = 1 sends (PowerStateNotificationType)1 to every plugin found.
                if (ps.PowerSetting == RemediationNativeMethods.GUID_MONITOR_POWER_ON)
                {
                    if (ps.Data == 0)
                    {
                        _log.Info($"Detecting power change {{{ps.Data}}} - entering a standby state.");

                        // Plugins are notified in list order, so an exception from one plugin
                        // skips the remaining ones and lands in the catch below.
                        foreach (var plugin in powerStateReceivingPlugins)
                        {
                            ((IReceivesPowerStateNotifications)plugin).ReceivePowerStateNotification(
                                (PowerStateNotificationType)ps.Data);
                        }
                    }
                    else if (ps.Data == 1)
                    {
                        _log.Info($"Detected power change {{{ps.Data}}} - exiting a standby state.");

                        foreach (var plugin in powerStateReceivingPlugins)
                        {
                            ((IReceivesPowerStateNotifications)plugin).ReceivePowerStateNotification(
                                (PowerStateNotificationType)ps.Data);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                const string MethodNameConst = nameof(PowerStatusChange);
                // The log line names the notification type by casting ps.Data, the same conversion
                // used for delivery.
                _log.Error(
                    $"{MethodNameConst} - Failed to communicate power {(PowerStateNotificationType)ps.Data} notification to Problem Identification Plugin.");

                _log.Trace($"{MethodNameConst} - {exception}");
            }
        }
    }
}

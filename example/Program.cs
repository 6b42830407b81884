/*
 * Runs the Startup Plugin from the console. Main adds the receiving plugin before the Startup
 * Plugin starts, so the agent returns it when searching by interface. It then turns each command
 * line into an agent event or a native power event until stop or end of input, and finally stops
 * the plugin.
 */
using System;
using Torritix.Client.Framework;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Remediation.Agent.Common;
using Torritix.Remediation.Agent.Common.Interfaces;
using Torritix.Remediation.Agent.Common.Interop;
using Torritix.Remediation.Agent.Plugin.Startup;

namespace Example
{
    /// <summary>Does the agent's part: loads the Startup Plugin beside a receiving plugin and raises the agent's events.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument, when given, is the data directory, otherwise ./data; console
            // output becomes the log writer.
            var agent = new Agent(args.Length > 0 ? args[0] : "./data", @"SOFTWARE\Torritix\Remediation", Console.Out);
            agent.AddPlugin(new ReceivingPlugin());
            var plugin = new StartupPlugin(agent);
            agent.AddPlugin(plugin);
            var info = plugin.GetAgentPluginInfo();
            Console.WriteLine($"Plugin: {info.PluginName} {info.PluginVersion} {info.PluginGuid:B} - {info.PluginDescription}");
            plugin.OnStartPlugin();

            string line;
            // A null line means end of input, which ends the loop the same way stop does.
            while ((line = Console.ReadLine()) != null && line.Trim() != "stop")
            {
                var words = line.Trim().Split(' ');
                var argument = words.Length == 2 ? words[1] : "";
                var user = argument.Split('\\');
                var isNumber = int.TryParse(argument, out var number);
                if (words[0] == "logon" && user.Length == 2)
                {
                    // The id is the key the agent's handlers are registered under, and raising it
                    // calls those handlers on this thread.
                    agent.RaiseEvent("{13715602-6BA0-4FB0-B71C-5BC5318DCB92}", new UserLogonEventArgs { EventName = "UserLogon", Domain = user[0], UserName = user[1] });
                }
                else if ((words[0] == "connect" || words[0] == "disconnect") && isNumber)
                {
                    var reason = words[0] == "connect" ? SessionChangeEventType.RemoteConnect : SessionChangeEventType.RemoteDisconnect;
                    agent.RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", new SessionChangeEventArgs { EventName = "SessionChange", Description = new SessionChangeDescription { SessionId = number, Reason = reason } });
                }
                else if (words[0] == "monitor" && isNumber)
                {
                    // Delivers the number as the data of a PBT_POWERSETTINGCHANGE event.
                    PowerEventTrigger.Raise(NativeMethods.PBT_POWERSETTINGCHANGE, number);
                }
                else if (words[0] == "power" && isNumber)
                {
                    // Any other code, such as 4 for PBT_APMSUSPEND or 18 for
                    // PBT_APMRESUMEAUTOMATIC, goes to the suspend/resume callback with no data.
                    PowerEventTrigger.Raise(number, 0);
                }
                else
                {
                    Console.WriteLine(@"Commands: logon DOMAIN\user, connect N, disconnect N, monitor D (0 off, 1 on), power T (PBT code), stop");
                }
            }

            plugin.OnStopPlugin();
        }

        private sealed class ReceivingPlugin : IFrameworkPlugin, IStartupEventSubscriber, IReceivesPowerStateNotifications
        {
            public void OnStartupComplete(object sender, StartupCompletedEventArgs args)
            {
                Console.WriteLine($"Receiving plugin: base URI {args.RestAdapter.BaseUri}, DeviceRegistered {args.DeviceRegistered}");
            }

            public void ReceivePowerStateNotification(PowerStateNotificationType notificationType)
            {
                Console.WriteLine($"Receiving plugin: power state {notificationType}");
            }
        }
    }
}

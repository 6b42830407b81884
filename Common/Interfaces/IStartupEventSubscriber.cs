namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>Implemented by the plugins that receive the Startup Plugin's StartupComplete event.</summary>
    public interface IStartupEventSubscriber
    {
        void OnStartupComplete(object sender, StartupCompletedEventArgs args);
    }
}

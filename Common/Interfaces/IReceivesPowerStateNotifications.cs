namespace Torritix.Remediation.Agent.Common.Interfaces
{
    /// <summary>Implemented by the plugins that are told when the monitor turns off and on.</summary>
    public interface IReceivesPowerStateNotifications
    {
        void ReceivePowerStateNotification(PowerStateNotificationType notificationType);
    }
}

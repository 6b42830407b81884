namespace Torritix.Remediation.Agent.Common
{
    /// <summary>
    /// The monitor's power setting data is cast to this type, so the numbers must stay 0 (off) and
    /// 1 (on).
    /// </summary>
    public enum PowerStateNotificationType
    {
        EnterStandby = 0,
        ExitStandby = 1
    }
}

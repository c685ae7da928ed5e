namespace Torrora.Enterprise.Lannezo.EnterpriseTransporter
{
    public enum JobTaskStatus
    {
        NotStarted = 0,
        Started,
        Pending,
        Success,
        SuccessWithWarning,
        Skipped,
        Failed,
        Timeout,
        IncorrectHandler
    }
}

/*
 * Task outcome, numbered implicitly from NotStarted at 0 through IncorrectHandler at 8.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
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

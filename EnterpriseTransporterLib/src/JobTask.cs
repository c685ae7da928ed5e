/*
 * Job steps, numbered implicitly from Start at 0 to BasAssignments at 12, so inserting a member
 * shifts every later value.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum JobTask
    {
        Start = 0,
        Validation,
        Replication,
        Disable,
        Migration,
        SwitchService,
        SetITPolicy,
        Deletion,
        Rollback,
        Complete,
        WaitForDisableUser,
        WaitForStartupUser,
        BasAssignments,
    }
}

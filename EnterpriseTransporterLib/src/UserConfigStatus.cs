/*
 * Three named states with implicit values: Running 0, Completed 1, RestoreMessagingData 2.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum UserConfigStatus
    {
        Running,
        Completed,
        RestoreMessagingData
    }
}

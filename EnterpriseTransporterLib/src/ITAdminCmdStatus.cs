/*
 * Status of an IT admin command; Unknown is -1, so Idle becomes 0.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    public enum ITAdminCmdStatus
    {
        Unknown = -1,
        Idle,
        NewData,
        CommandProcessing,
        RequestSent,
        RequestSuccess,
        RequestTimeout,
        RequestError,
        RequestReceived
    }
}

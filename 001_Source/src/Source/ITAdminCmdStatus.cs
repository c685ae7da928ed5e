namespace Torrora.Enterprise.Lannezo.EnterpriseTransporter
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

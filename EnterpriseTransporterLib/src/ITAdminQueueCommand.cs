namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// The values are explicit and not contiguous, so renumbering a member changes what any stored
    /// or compared number means.
    /// </summary>
    public enum ITAdminQueueCommand
    {
        /// <summary>
        /// Action control is None
        /// </summary>
        None = 0,
        /// <summary>
        /// Action control is attempt IT policy change
        /// </summary>
        SetITPolicy = 3,
        /// <summary>
        /// Action control is attempt a service book push
        /// </summary>
        UpdateServiceData = 10,
        /// <summary>
        /// Action control is attempt a host routing table switch
        /// </summary>
        SwitchService = 11
    }
}

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Only Success is pinned to 0; the rest follow in declaration order, SuccessWithWarning 1
    /// through Unknown 9. Inserting a member renumbers those after it. TestCallResult holds Unknown
    /// until a test call is made.
    /// </summary>
    public enum BasValidationState
    {
        /// <summary>
        /// BAS validation call succeeded.
        /// </summary>
        Success = 0,

        /// <summary>
        /// BAS validation call succeeded but with warnings.
        /// </summary>
        SuccessWithWarning,

        /// <summary>
        /// BUA is not installed on the destination.
        /// </summary>
        BuaNotInstalled,

        /// <summary>
        /// BAS validation call to BUA failed.
        /// </summary>
        CallFailed,

        /// <summary>
        /// Credentials are missing.
        /// </summary>
        MissingCredentials,

        /// <summary>
        /// BAS Url setting not found.
        /// </summary>
        BasUrlNotFound,

        /// <summary>
        /// BAS service is not running.
        /// </summary>
        BasNotRunning,

        /// <summary>
        /// Unauthorized.
        /// </summary>
        Unauthorized,

        /// <summary>
        /// Call to BAS service timed out.
        /// </summary>
        OperationTimedOut,

        /// <summary>
        /// Unknown occurred.
        /// </summary>
        Unknown,
    }
}

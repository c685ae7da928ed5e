namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Enum representing the possible states of a BlackBerrUser.
    /// </summary>
    // Order is important because it uses the Max function on running
    // users for manifest status output.
    public enum BlackBerryUserStatus
    {
        /// <summary>
        /// Values are compared numerically, so a new state must go where its rank belongs;
        /// inserting one shifts every later value.
        /// </summary>
        NotStarted = 0,
        ValidationStarted,
        ValidationCompleteSuccess,
        ValidationCompleteWarnings,
        ValidationFailed,
        ReplicationStarted,
        ReplicationCompleteSuccess,
        ReplicationFailed,
        MigrationStarted,
        MigrationCompleteSuccess,
        MigrationCompleteWarnings,
        MigrationCompletePending,
        MigrationFailed,
        MigrationSkippedDueToValidationFailure,
        Skipped,
    }
}

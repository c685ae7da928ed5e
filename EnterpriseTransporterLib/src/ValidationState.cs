namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// The validation result for the manifest file as a whole.
    /// </summary>
    public enum ValidationState
    {
        /// <summary>
        /// Manifest is Invalid - ET was not able to validate the full contents of the
        /// manifest file.
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Manifest is Valid, albeit with warnings. This is evidenced by at least ONE
        /// user in the manifest having a validation state set to Warnings.
        /// </summary>
        Warnings = 1,

        /// <summary>
        /// Manifest is Valid - no warnings.
        /// </summary>
        Valid = 2,
    }
}

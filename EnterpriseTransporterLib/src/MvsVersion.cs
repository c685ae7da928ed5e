namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Enum representing the BlackBerry admin server version
    /// </summary>
    public enum MvsVersion
    {
        /// <summary>
        /// Zero is the enum default, so an unset value reads as Unknown.
        /// </summary>
        Unknown = 0,
        SmallBusiness = 1,
        VantageShasta =2,
        Tahoe=3,
        NotInstalled = 4
    }
}

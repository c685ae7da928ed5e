namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    using System;

    /// <summary>
    /// A static class to define constants which do not change for the entire system.
    /// </summary>
    public static class Constants
    {
        #region Constants

        /// <summary>
        /// Version 1.0 constant
        /// </summary>
        public static readonly Version VersionIgnore = new Version(1, 0, 0, 0);

        /// <summary>
        /// Version 4.0 constant
        /// </summary>
        public static readonly Version Version40 = new Version(4, 0);

        /// <summary>
        /// Version 4.0.0 constant
        /// </summary>
        public static readonly Version Version400 = new Version(4, 0, 0);

        /// <summary>
        /// Version 4.0.2 constant
        /// </summary>
        public static readonly Version Version402 = new Version(4, 0, 2);

        /// <summary>
        /// Version 4.1 constant
        /// </summary>
        public static readonly Version Version41 = new Version(4, 1);

        /// <summary>
        /// Version 4.1.0 constant
        /// </summary>
        public static readonly Version Version410 = new Version(4, 1, 0);

        /// <summary>
        /// Version 4.1.1 constant
        /// </summary>
        public static readonly Version Version411 = new Version(4, 1, 1);

        /// <summary>
        /// Version 4.1.2 constant
        /// </summary>
        public static readonly Version Version412 = new Version(4, 1, 2);

        /// <summary>
        /// Version 4.1.3 constant
        /// </summary>
        public static readonly Version Version413 = new Version(4, 1, 3);

        /// <summary>
        /// Version 4.1.4 constant
        /// </summary>
        public static readonly Version Version414 = new Version(4, 1, 4);

        /// <summary>
        /// Version 4.1.5 constant
        /// </summary>
        public static readonly Version Version415 = new Version(4, 1, 5);

        /// <summary>
        /// Version 4.1.6 constant
        /// </summary>
        public static readonly Version Version416 = new Version(4, 1, 6);

        /// <summary>
        /// Version 4.1.6 MR5 constant
        /// </summary>
        public static readonly Version Version416MR5 = new Version(4, 1, 6, 17);

        /// <summary>
        /// Version 4.1.7 constant
        /// </summary>
        public static readonly Version Version417 = new Version(4, 1, 7);
        /// <summary>
        /// Version 4.3.0 constant
        /// </summary>
        public static readonly Version Version430 = new Version(4, 3, 0);

        /// <summary>
        /// Version 4.3.1 constant
        /// </summary>
        public static readonly Version Version431 = new Version(4, 3, 1);

        /// <summary>
        /// Version 4.5.0 constant
        /// </summary>
        public static readonly Version Version450 = new Version(4, 5, 0);

        /// <summary>
        /// Version 5.0.0 constant
        /// </summary>
        public static readonly Version Version500 = new Version(5, 0, 0);

        /// <summary>        
        /// Version 5.0.1 constant
        /// </summary>
        public static readonly Version Version501 = new Version(5, 0, 1);

        /// <summary>        
        /// Version 5.0.1 post Eap1 constant
        /// </summary>
        public static readonly Version Version501PostEap1 = new Version(5, 0, 1, 20090715);

        /// <summary>        
        /// Version 5.0.3 constant
        /// </summary>
        public static readonly Version Version503 = new Version(5, 0, 3);

        #endregion
    }
}

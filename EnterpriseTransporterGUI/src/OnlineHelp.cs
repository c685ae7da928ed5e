using System;
using System.Reflection;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Helper class for constructing the URI for help pages
    /// </summary>
    class OnlineHelp
    {
        #region Public constants

        /// <summary>
        /// The host name for help
        /// </summary>
        public const string HelpHost = "docs.vendor.example";

        /// <summary>
        /// Database Configuration page
        /// </summary>
        public const string HelpDbConfig = "/DBConfig";

        /// <summary>
        /// Find Users page
        /// </summary>
        public const string HelpFindUsers = "/FindUsers";

        /// <summary>
        /// User Configuration page
        /// </summary>
        public const string HelpUserConfig = "/UserConfig";

        #endregion Public constants

        #region Private fields

        /// <summary>
        /// The version encapsulated in a Version object
        /// </summary>
        private static readonly Version AppVersion = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// The major version of this release of ET
        /// </summary>
        private static readonly String ETVersionMajor = AppVersion.Major.ToString();

        /// <summary>
        /// The minor version of this release of ET
        /// </summary>
        private static readonly String ETVersionMinor = AppVersion.Minor.ToString();

        /// <summary>
        /// The build version of this release of ET
        /// </summary>
        private static readonly String ETVersionBuild = AppVersion.Build.ToString();

        /// <summary>
        /// The version of this release of ET in string form
        /// </summary>
        private static readonly String ETVersion = ETVersionMajor + "." + ETVersionMinor + "." + ETVersionBuild;

        #endregion Private fields

        #region Public fields

        public static readonly string HelpHome = "/HLP/BRK/" + ETVersion + "/en/ET";
        #endregion Public fields

        #region Public methods

        /// <summary>
        /// Builds the URI of the help home page
        /// </summary>
        public static Uri OnlineHelpUriBuilder()
        {
            // A null helpPath makes the result the home page itself.
            return OnlineHelpUriBuilder(HelpHome, null);
        }

        /// <summary>
        /// Builds the URI of a help page below the help home directory
        /// </summary>
        public static Uri OnlineHelpUriBuilder(string helpPath)
        {
            // helpPath must start with "/" like the HelpDbConfig, HelpFindUsers and HelpUserConfig
            // constants, because it is appended without a separator.
            return OnlineHelpUriBuilder(HelpHome, helpPath);
        }

        /// <summary>
        /// Builds the URI of a help page below the given help home directory
        /// </summary>
        public static Uri OnlineHelpUriBuilder(string helpHome, string helpPath)
        {
            UriBuilder builder = new UriBuilder();
            builder.Scheme = "http";
            builder.Host = HelpHost;
            builder.Path = helpHome;
            if (!string.IsNullOrEmpty(helpPath))
            {
                // Plain concatenation: HelpHome plus "/DBConfig" gives ".../en/ET/DBConfig".
                // Without a leading slash the page name would merge into "ET".
                builder.Path += helpPath;
            }
            return builder.Uri;
        }

        #endregion Public methods
    }
}

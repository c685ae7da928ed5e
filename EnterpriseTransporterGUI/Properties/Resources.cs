/*
 * Builds one ResourceManager on first use and keeps it in a static field. The Green_CheckMark
 * property then looks the bitmap up by name through it, in the current UI culture.
 */
namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to the images in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    // The base name must equal the embedded resource's full name, or each lookup
                    // throws MissingManifestResourceException.
                    resourceManager = new ResourceManager("Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceManager;
            }
        }

        internal static Bitmap Green_CheckMark
        {
            get { return (Bitmap)ResourceManager.GetObject("Green_CheckMark", CultureInfo.CurrentUICulture); }
        }
    }
}

namespace GarsaLio.GalvoNix.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the library's strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("GarsaLio.GalvoNix.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string SyncExportOneRunWarning
        {
            get { return ResourceManager.GetString("SyncExportOneRunWarning", Culture); }
        }

        internal static string SyncRunningInBackground
        {
            get { return ResourceManager.GetString("SyncRunningInBackground", Culture); }
        }
    }
}

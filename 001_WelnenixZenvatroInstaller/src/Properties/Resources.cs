namespace Welnenix.Zenvatro.Installer.Properties
{
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        static readonly ResourceManager resourceManager = new ResourceManager("Welnenix.Zenvatro.Installer.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The .cmd text that reserves the event receiver's URLs.
        /// </summary>
        internal static string InstallUrlReservation
        {
            get { return resourceManager.GetString("InstallUrlReservation"); }
        }
    }
}

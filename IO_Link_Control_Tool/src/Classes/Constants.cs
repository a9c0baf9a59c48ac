using System;
using System.IO;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    public static class Constants
    {
        /// <summary>
        /// The settings file, in the per-user folder that also holds the app's other folders
        /// (see ApplicationSettings_t).
        /// </summary>
        public static readonly string ApplicationConfigurationPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Miledor", "atIOLink", "ApplicationConfiguration.json");
    }
}

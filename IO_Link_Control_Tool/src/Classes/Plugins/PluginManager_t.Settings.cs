using System.IO;
using System.Linq;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The part of PluginManager_t that reads ApplicationSettings_t.
    /// </summary>
    public partial class PluginManager_t
    {
        /// <summary>
        /// The libraries the settings list (the plugins shipped beside the app) first, then
        /// those imported into the plugins directory.
        /// </summary>
        partial void LoadConfiguredPlugins()
        {
            var settings = ApplicationSettings_t.Instance;
            var paths = settings.Plugins.Select(descriptor => descriptor.Path).ToList();
            if (Directory.Exists(settings.PluginsDirectory))
            {
                paths.AddRange(Directory.GetFiles(settings.PluginsDirectory, "*.dll"));
            }
            LoadPlugins(paths);
        }
    }
}

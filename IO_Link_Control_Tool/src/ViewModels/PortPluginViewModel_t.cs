using SolvoTra.ControlTool.SDK.Plugin;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Interfaces;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    /// <summary>
    /// A port plugin as the plugin window lists it and as a port holds it (PortBase_t.Plugins,
    /// which tells it whether the master is connected).
    /// </summary>
    public class PortPluginViewModel_t : IPluginViewModel
    {
        public PortPluginViewModel_t(Plugin_t plugin)
        {
            PluginType = plugin;
            PluginInstance = (IPortPlugin)plugin.CreateInstance();
        }

        public Plugin_t PluginType { get; }

        public IPortPlugin PluginInstance { get; }

        public string Name => PluginInstance.Name;

        public string Author => PluginType.Author;

        public string Version => PluginType.Version;

        public string Description => PluginInstance.Description;

        public string LibraryName => PluginType.LibraryName;

        public string LibraryPath => PluginType.LibraryPath;

        public bool IsVisible => true;

        /// <summary>
        /// The plugin contracts carry no licensing information.
        /// </summary>
        public string Restriction => string.Empty;
    }
}

using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Plugin;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Interfaces;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    /// <summary>
    /// A master plugin as the plugin window lists it and as a master offers it
    /// (MasterPluginWindow shows Control).
    /// </summary>
    public class MasterPluginViewModel_t : IPluginViewModel
    {
        /// <param name="communicationInterface">The master's interface: given, the plugin is
        /// initialized with the app's log and gets the interface, ready to be shown; without it
        /// (the plugin window's list) it is only described.</param>
        public MasterPluginViewModel_t(Plugin_t plugin, IUnifiedCommunication communicationInterface = null)
        {
            PluginType = plugin;
            PluginInstance = (IMasterPlugin)plugin.CreateInstance();
            if (communicationInterface != null)
            {
                PluginInstance.Initialize(MessageLogger.Instance);
                PluginInstance.CommunicationInterface = communicationInterface;
            }
        }

        public Plugin_t PluginType { get; }

        public IMasterPlugin PluginInstance { get; }

        public UserControl Control => PluginInstance.View;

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

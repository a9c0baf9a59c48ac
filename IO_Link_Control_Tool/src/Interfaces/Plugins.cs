using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.Interfaces
{
    /// <summary>
    /// Contract for an entry in the topology tree, tying a display name to the master port number
    /// and the port object of the attached device.
    /// </summary>
    public interface ITopologyNode
    {
        /// <summary>
        /// Node-Name displayed in the topology
        /// </summary>
        string NodeName { get; }

        /// <summary>
        /// Port-Number of device connection in the tree to the master
        /// </summary>
        byte PortNumber { get; }

        /// <summary>
        /// Reference to the connected port representing the device at the specific port
        /// </summary>
        PortBase_t Port { get; }
    }

    /// <summary>
    /// Metadata a plugin exposes to the host; every member is get-only, so this contract gives the
    /// host no way to change it.
    /// </summary>
    public interface IPluginViewModel
    {
        /// <summary>
        /// Name of the plugin
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Author of the plugin
        /// </summary>
        string Author { get; }

        /// <summary>
        /// Version of the plugin
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Description of the plugin
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Library name of the plugin
        /// </summary>
        string LibraryName { get; }

        /// <summary>
        /// Library path of the plugin
        /// </summary>
        string LibraryPath { get; }

        /// <summary>
        /// A flag describing whether the plugin should be visible in the main menu
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Additional information about licensing
        /// </summary>
        string Restriction { get; }
    }
}

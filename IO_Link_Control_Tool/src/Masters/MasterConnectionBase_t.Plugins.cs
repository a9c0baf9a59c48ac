using System;
using System.Collections.ObjectModel;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.Masters
{
    /// <summary>
    /// The plugins a master offers: the plugin management's part of MasterConnectionBase_t.
    /// </summary>
    public abstract partial class MasterConnectionBase_t
    {
        /// <summary>
        /// The master plugins for this master (MasterControlUserControl's plugin tiles).
        /// </summary>
        public ObservableCollection<MasterPluginViewModel_t> Plugins { get; } = new ObservableCollection<MasterPluginViewModel_t>();

        /// <summary>
        /// Offers the master plugins whose IMasterPluginType names this master's vendor (and
        /// master id), each initialized with the app's log and given this master's communication
        /// interface, and gives each port the port plugins. A plugin that fails is logged and
        /// left out.
        /// </summary>
        public void UpdatePlugins()
        {
            foreach (var plugin in Plugins) plugin.PluginInstance.Dispose();
            Plugins.Clear();

            if (MasterInfo != null)
            {
                foreach (var plugin in PluginManager_t.Instance.GetMasterPlugins(MasterInfo.VendorId, MasterInfo.MasterId))
                {
                    Offer(plugin, () => Plugins.Add(new MasterPluginViewModel_t(plugin, CommunicationInterface)));
                }
            }

            foreach (var port in Ports)
            {
                port.Plugins.Clear();
                foreach (var plugin in PluginManager_t.Instance.Plugins)
                {
                    Offer(plugin, () =>
                    {
                        var portPlugin = new PortPluginViewModel_t(plugin);
                        portPlugin.PluginInstance.IsConnected = ConnectionState == ConnectionState.Online;
                        port.Plugins.Add(portPlugin);
                    });
                }
            }
        }

        private static void Offer(Plugin_t plugin, Action offer)
        {
            try
            {
                offer();
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.LogError($"The plugin of {plugin.LibraryName} could not be started: {ex.Message}");
            }
        }
    }
}

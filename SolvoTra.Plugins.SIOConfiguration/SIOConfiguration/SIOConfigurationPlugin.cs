/*
 * Adapts a configuration user control to the host's master-plugin contract, with fixed name and
 * description texts and a descriptor as its plugin type. Initialize must run first: it hands the
 * logger to the control class, creates the control and subscribes to its close event, which is
 * then passed on as this plugin's own OnClose. View, CommunicationInterface and Dispose all go
 * through that control, so before Initialize, View returns null and the other two hit a null
 * reference.
 */
using System;
using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Plugin;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Plugins.SIOConfiguration.Models;
using SolvoTra.Plugins.SIOConfiguration.View;
using IMasterPluginType = SolvoTra.ControlTool.SDK.Interfaces.IMasterPluginType;
using IUnifiedCommunication = SolvoTra.ControlTool.SDK.Communication.IUnifiedCommunication;

namespace SolvoTra.Plugins.SIOConfiguration
{
    public class SIOConfigurationPlugin : IMasterPlugin
    {
        private readonly PluginDescriptor_t _pluginDescriptor = new PluginDescriptor_t();

        public IMasterPluginType PluginType
        {
            get { return _pluginDescriptor; }
        }

        public string Name
        {
            get { return "SIO CONFIGURATION"; }
        }

        public string Description
        {
            get { return "Plugin module for SIO configuration."; }
        }

        public event OnClosingRequested OnClose;

        public UserControl View
        {
            get { return _sioConfigurationControl; }
        }

        public IUnifiedCommunication CommunicationInterface
        {
            set { _sioConfigurationControl.CommunicationInterface = value; }
        }

        private void ClosingRequested(object o, EventArgs e)
        {
            // The null check skips raising the event when the host has not subscribed any handler.
            if (null != OnClose)
            {
                OnClose();
            }
        }

        public void Dispose()
        {
            // Detaching the handler stops the control from calling back into this plugin.
            _sioConfigurationControl.OnClose -= ClosingRequested;
        }

        public void Initialize(ILogger messageLogger)
        {
            SIOConfigurationControl.Logger = messageLogger;
            _sioConfigurationControl = new SIOConfigurationControl();
            _sioConfigurationControl.OnClose += ClosingRequested;
        }

        private SIOConfigurationControl _sioConfigurationControl;
    }
}

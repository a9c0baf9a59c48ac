/*
 * Adapts the firmware update control to the host's IMasterPlugin contract: Initialize creates the
 * control and relays its close request through OnClose, and Dispose removes that subscription.
 * Initialize must run before View, CommunicationInterface or Dispose are used, because View is
 * null until then and the other two dereference the control.
 */
using System;
using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Plugin;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Plugins.MasterFrimwareUpdate.Models;
using SolvoTra.Plugins.MasterFrimwareUpdate.View;

namespace SolvoTra.Plugins.MasterFrimwareUpdate
{
  /// <summary>
  /// Master firmware plugin for control tool software
  /// </summary>
  public class FWUpdatePlugin : IMasterPlugin
  {
    private FirmwareUpdateControl _firmwareUpdateControl;
    /// <summary>
    /// Backs PluginType, which reports the vendor id together with a null MasterId.
    /// </summary>
    private readonly PluginDescriptor_t _pluginDescriptor = new PluginDescriptor_t();

    // Property

    public IMasterPluginType PluginType { get { return _pluginDescriptor; } }
    public string Name { get { return Models.PluginDescriptor_t.PluginName; } }
    public string Description { get { return Models.PluginDescriptor_t.PluginDescription; } }
    public UserControl View { get { return _firmwareUpdateControl; } }
    /// <summary>
    /// Write-only; the value is stored on the control, which checks it when an update starts.
    /// </summary>
    public IUnifiedCommunication CommunicationInterface { set { _firmwareUpdateControl.CommunicationInterface = value; } }
    public ILogger MessageLogger { get; set;}

    // Event

    private void ClosingRequested(object o, System.EventArgs e)
    {
      // The null-conditional call drops the close request when nothing has subscribed to OnClose.
      OnClose?.Invoke();
    }

    //Method

    public void Dispose()
    {
      _firmwareUpdateControl.OnClose -= ClosingRequested;
    }
   
    public void Initialize(ILogger messageLogger)
    {
      // Each call builds a fresh control, so View and CommunicationInterface refer to the latest
      // one.
      _firmwareUpdateControl = new FirmwareUpdateControl();
      _firmwareUpdateControl.OnClose += ClosingRequested;
      MessageLogger = messageLogger;
    }

    public event OnClosingRequested OnClose;
  }

}

using System;
using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Interfaces;

namespace SolvoTra.ControlTool.SDK.Plugin
{
    /// <summary>
    /// Raised when a plugin asks the app to close its window.
    /// </summary>
    public delegate void OnClosingRequested();

    /// <summary>
    /// A plugin for masters of the type it names. Initialize comes first; then the app sets the
    /// master's communication interface and shows View.
    /// </summary>
    public interface IMasterPlugin : IDisposable
    {
        IMasterPluginType PluginType { get; }

        string Name { get; }

        string Description { get; }

        UserControl View { get; }

        IUnifiedCommunication CommunicationInterface { set; }

        void Initialize(ILogger messageLogger);

        event OnClosingRequested OnClose;
    }

    /// <summary>
    /// A plugin listed on a port; the app tells it whether the master is connected.
    /// </summary>
    public interface IPortPlugin
    {
        string Name { get; }

        string Description { get; }

        bool IsConnected { get; set; }
    }
}

using System;
using SolvoTra.ControlTool.SDK.Communication;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// A communication module: an assembly with an IUnifiedCommunication type, through which
    /// masters are reached, and the IConnectionPropertiesUserControl that edits its connection.
    /// </summary>
    public class CommunicationModul_t
    {
        private readonly Type _connectionPropertiesType;
        private IConnectionPropertiesUserControl _connectionPropertiesUserControl;

        public CommunicationModul_t(string name, Type communicationInterfaceType, Type connectionPropertiesType)
        {
            Name = name;
            CommunicationInterfaceType = communicationInterfaceType;
            _connectionPropertiesType = connectionPropertiesType;
        }

        public string Name { get; }

        /// <summary>
        /// The type a master's communication interface is created from (it has a public
        /// parameterless constructor).
        /// </summary>
        public Type CommunicationInterfaceType { get; }

        /// <summary>
        /// True for wired masters (IWiredCommunication), false for wireless ones.
        /// </summary>
        public bool IsWired => typeof(IWiredCommunication).IsAssignableFrom(CommunicationInterfaceType);

        /// <summary>
        /// The module's connection settings view; one for the module, made when first shown.
        /// </summary>
        public IConnectionPropertiesUserControl ConnectionPropertiesUserControl =>
            _connectionPropertiesUserControl ??= (IConnectionPropertiesUserControl)Activator.CreateInstance(_connectionPropertiesType);
    }
}

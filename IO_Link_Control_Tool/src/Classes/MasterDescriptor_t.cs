using System;
using Newtonsoft.Json;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// A master as the settings file keeps it (ApplicationSettings_t.Masters): what
    /// MainWindowViewModel_t.LoadConfigurations needs to make it again, and whether it was active
    /// and online.
    /// </summary>
    [Serializable]
    [JsonObject]
    internal class MasterDescriptor_t
    {
        [JsonConstructor]
        private MasterDescriptor_t()
        {
        }

        public MasterDescriptor_t(MasterConnectionBase_t masterConnection)
        {
            Name = masterConnection.Name;
            ConnectionType = masterConnection.CommunicationModuleName;
            ConnectionString = masterConnection.CommunicationInterface.ConnectionConfiguration?.Serialize();
            NumberOfPorts = masterConnection.NumberOfPorts;
            CycleTime = masterConnection.CycleTime;
            IsActive = masterConnection.Active;
            IsOnline = masterConnection.ConnectionState == ConnectionState.Online;
        }

        [JsonProperty("name")]
        public string Name { get; private set; }

        /// <summary>
        /// The name of the communication module.
        /// </summary>
        [JsonProperty("connectionType")]
        public string ConnectionType { get; private set; }

        /// <summary>
        /// The module's connection configuration, serialized.
        /// </summary>
        [JsonProperty("connectionString")]
        public string ConnectionString { get; private set; }

        [JsonProperty("numberOfPorts")]
        public ushort NumberOfPorts { get; private set; }

        [JsonProperty("cycleTime")]
        public ushort CycleTime { get; private set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; private set; }

        [JsonProperty("isOnline")]
        public bool IsOnline { get; private set; }
    }
}

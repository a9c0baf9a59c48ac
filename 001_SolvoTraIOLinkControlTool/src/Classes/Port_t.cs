using System.Collections.Generic;
using System.Linq;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IOLink.IODD.Types;
using Event_t = SolvoTra.ControlTool.SDK.Types.Event_t;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// A wired port of a master: its configuration (mode, Pin2, data storage, the ids the user
    /// chose), its status as the master's cycle reports it, the device found on it, and the
    /// handlers that send its services to the master with its number.
    /// </summary>
    public class Port_t : PortBase_t
    {
        private PortMode _portMode = PortMode.PortModeInactive;
        private DataStorageMode _dataStorageMode = DataStorageMode.Disabled;
        private Pin2Configuration _pin2Configuration = Pin2Configuration.NotSupported;
        private StatusInfo _statusInfo = StatusInfo.STATUS_NOT_AVAILABLE;
        private IOLinkRevision _revision = IOLinkRevision.IOLinkRevision_1_1;
        private ushort _userConfiguredVendorId;
        private uint _userConfiguredDeviceId;
        private ushort _userConfiguredCycleTime;
        private IOLinkRevision _userConfiguredRevision = IOLinkRevision.IOLinkRevision_1_1;
        private IoddChangedEventArgs _ioddInfo;

        public Port_t(byte portNumber, MasterConnectionBase_t masterConnection) : base(portNumber, masterConnection)
        {
            Name = $"Port {portNumber}";
            ServiceHandler = new PortHandler_t(this, masterConnection?.CommunicationInterface);
            IsduHandler = new IsduHandler_t(ServiceHandler);
            BlobHandler = new BlobHandler_t(IsduHandler);
        }

        public IWiredCommunication CommunicationInterface => (MasterConnection as MasterConnection_t)?.WiredCommunicationInterface;

        public string FullName => MasterConnection == null ? Name : $"{MasterConnection.Name}, {Name}";

        #region Configuration

        public PortMode PortMode
        {
            get => _portMode;
            set { if (_portMode != value) { _portMode = value; OnPropertyChanged(nameof(PortMode)); } }
        }

        public DataStorageMode DataStorageMode
        {
            get => _dataStorageMode;
            set { if (_dataStorageMode != value) { _dataStorageMode = value; OnPropertyChanged(nameof(DataStorageMode)); } }
        }

        public Pin2Configuration Pin2Configuration
        {
            get => _pin2Configuration;
            set { if (_pin2Configuration != value) { _pin2Configuration = value; OnPropertyChanged(nameof(Pin2Configuration)); } }
        }

        public ushort UserConfiguredVendorId
        {
            get => _userConfiguredVendorId;
            set { if (_userConfiguredVendorId != value) { _userConfiguredVendorId = value; OnPropertyChanged(nameof(UserConfiguredVendorId)); } }
        }

        public uint UserConfiguredDeviceId
        {
            get => _userConfiguredDeviceId;
            set { if (_userConfiguredDeviceId != value) { _userConfiguredDeviceId = value; OnPropertyChanged(nameof(UserConfiguredDeviceId)); } }
        }

        /// <summary>
        /// The cycle time the port runs its device with, in the unit of the port configuration.
        /// </summary>
        public ushort UserConfiguredCycleTime
        {
            get => _userConfiguredCycleTime;
            set { if (_userConfiguredCycleTime != value) { _userConfiguredCycleTime = value; OnPropertyChanged(nameof(UserConfiguredCycleTime)); } }
        }

        public IOLinkRevision UserConfiguredRevision
        {
            get => _userConfiguredRevision;
            set { if (_userConfiguredRevision != value) { _userConfiguredRevision = value; OnPropertyChanged(nameof(UserConfiguredRevision)); } }
        }

        /// <summary>
        /// Takes the configuration the master holds for the port.
        /// </summary>
        internal void SetConfiguration(PortConfiguration_t configuration)
        {
            PortMode = configuration.PortMode;
            Pin2Configuration = configuration.Pin2Configuration;
            if (configuration.PortMode == PortMode.PortModeIOLink)
            {
                UserConfiguredVendorId = configuration.VendorId;
                UserConfiguredDeviceId = configuration.DeviceId;
                UserConfiguredCycleTime = (ushort)configuration.CycleTime;
                DataStorageMode = configuration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV11WithBackupAndRestore ? DataStorageMode.BackupAndRestore
                    : configuration.ValidationAndBackup == ValidationAndBackupMode.TypeCompatibleV11WithRestore ? DataStorageMode.Restore
                    : DataStorageMode.Disabled;
            }
        }

        #endregion

        #region Status

        public StatusInfo StatusInfo
        {
            get => _statusInfo;
            private set
            {
                if (_statusInfo == value) return;
                _statusInfo = value;
                OnPropertyChanged(nameof(StatusInfo));
                OnPropertyChanged(nameof(IsOperating));
            }
        }

        public override bool IsOperating => StatusInfo == StatusInfo.STATUS_OPERATE;

        /// <summary>
        /// The IO-Link revision of the device on the port.
        /// </summary>
        public IOLinkRevision Revision
        {
            get => _revision;
            private set { if (_revision != value) { _revision = value; OnPropertyChanged(nameof(Revision)); } }
        }

        /// <summary>
        /// The status of the last cycle; null while the master is offline.
        /// </summary>
        public PortStatus_t CurrentStatus { get; private set; }

        /// <summary>
        /// The identity of the device last found operating on the port.
        /// </summary>
        public StoredDeviceInfo_t StoredDeviceInfo { get; } = new StoredDeviceInfo_t();

        /// <summary>
        /// Takes the status the master's cycle read, with the diagnosis entries as pending events.
        /// </summary>
        internal void SetStatus(PortStatus_t status, List<Event_t> diagEntries)
        {
            CurrentStatus = status;
            StatusInfo = status.PortStatus;
            if (status.PortStatus == StatusInfo.STATUS_OPERATE)
            {
                Revision = status.Revision;
                ProcessDataInputLength = status.ProcessDataInputLength;
                ProcessDataOutputLength = status.ProcessDataOutputLength;
                StoredDeviceInfo.VendorId = status.VendorId;
                StoredDeviceInfo.DeviceId = status.DeviceId;
                StoredDeviceInfo.Revision = status.Revision;
            }

            diagEntries ??= new List<Event_t>();
            if (!diagEntries.Select(e => e.Code).SequenceEqual(PendingEvents.Select(e => e.EventObject.Code)))
            {
                PendingEvents.Clear();
                foreach (var entry in diagEntries) PendingEvents.Add(NamedEvent(entry));
                OnPropertyChanged(nameof(HasEvent));
            }
        }

        /// <summary>
        /// An event with its name: a standard master event first, else one of the device's IODD.
        /// </summary>
        private EventModel_t NamedEvent(Event_t eventObject)
        {
            if (StandardMasterEventCollection_t.Instance.TryGetStandardMasterEvent(eventObject.Code, out var standardEvent))
                return new EventModel_t(eventObject, standardEvent?.Name?.Value, standardEvent?.Description?.Value);

            var ioddEvent = IoddModel?.GetEvent(eventObject.Code);
            return ioddEvent != null ? new EventModel_t(eventObject, ioddEvent.Name?.Value, ioddEvent.Description?.Value) : new EventModel_t(eventObject);
        }

        public override void ResetStatus()
        {
            CurrentStatus = null;
            StatusInfo = StatusInfo.STATUS_NOT_AVAILABLE;
            PendingEvents.Clear();
            OnPropertyChanged(nameof(HasEvent));
        }

        #endregion

        #region IODD

        /// <summary>
        /// The IODD assigned to the port; assigning one raises IoddChanged.
        /// </summary>
        public override IoddChangedEventArgs IoddInfo
        {
            get => _ioddInfo;
            set
            {
                _ioddInfo = value;
                DeviceVariant = value?.SelectedVariant;
                DeviceName = value?.SelectedVariant?.Name?.Value ?? value?.SelectedIodd?.DeviceIdentity.DeviceName?.Value;
                OnPropertyChanged(nameof(IoddInfo));
                OnPropertyChanged(nameof(DeviceName));
                OnPropertyChanged(nameof(IoddModel));
                OnPropertyChanged(nameof(IoddModelSelected));
                NotifyIoddChanged();
            }
        }

        #endregion
    }
}

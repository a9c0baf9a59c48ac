using System;
using System.Collections.Generic;
using System.Linq;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IODDCatalogWpf.Models;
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
        private bool _iqInputState;

        public Port_t(byte portNumber, MasterConnectionBase_t masterConnection) : base(portNumber, masterConnection)
        {
            Name = $"Port {portNumber}";
            ServiceHandler = new PortHandler_t(this, masterConnection?.CommunicationInterface);
            IsduHandler = new IsduHandler_t(ServiceHandler);
            BlobHandler = new BlobHandler_t();
        }

        public IWiredCommunication CommunicationInterface => (MasterConnection as MasterConnection_t)?.WiredCommunicationInterface;

        public string FullName => MasterConnection == null ? Name : $"{MasterConnection.Name}, {Name}";

        #region Configuration

        public PortMode PortMode
        {
            get => this._portMode;
            set
            {
                if (this._portMode == value) return;
                this._portMode = value;
                this.OnPropertyChanged(nameof(PortMode));
            }
        }

        public DataStorageMode DataStorageMode
        {
            get => this._dataStorageMode;
            set
            {
                if (this._dataStorageMode == value) return;
                this._dataStorageMode = value;
                this.OnPropertyChanged(nameof(DataStorageMode));
            }
        }

        public Pin2Configuration Pin2Configuration
        {
            get => this._pin2Configuration;
            set
            {
                if (this._pin2Configuration == value) return;
                this._pin2Configuration = value;
                this.OnPropertyChanged(nameof(Pin2Configuration));
            }
        }

        public ushort UserConfiguredVendorId
        {
            get => this._userConfiguredVendorId;
            set
            {
                if (this._userConfiguredVendorId == value) return;
                this._userConfiguredVendorId = value;
                this.OnPropertyChanged(nameof(UserConfiguredVendorId));
            }
        }

        public uint UserConfiguredDeviceId
        {
            get => this._userConfiguredDeviceId;
            set
            {
                if (this._userConfiguredDeviceId == value) return;
                this._userConfiguredDeviceId = value;
                this.OnPropertyChanged(nameof(UserConfiguredDeviceId));
            }
        }

        /// <summary>
        /// The cycle time the port runs its device with, in the unit of the port configuration.
        /// </summary>
        public ushort UserConfiguredCycleTime
        {
            get => this._userConfiguredCycleTime;
            set
            {
                if (this._userConfiguredCycleTime == value) return;
                this._userConfiguredCycleTime = value;
                this.OnPropertyChanged(nameof(UserConfiguredCycleTime));
            }
        }

        public IOLinkRevision UserConfiguredRevision
        {
            get => this._userConfiguredRevision;
            set
            {
                if (this._userConfiguredRevision == value) return;
                this._userConfiguredRevision = value;
                this.OnPropertyChanged(nameof(UserConfiguredRevision));
            }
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
            get => this._statusInfo;
            private set
            {
                if (this._statusInfo == value) return;
                this._statusInfo = value;
                this.OnPropertyChanged(nameof(StatusInfo));
                this.OnPropertyChanged(nameof(IsOperating));
            }
        }

        public override bool IsOperating => StatusInfo == StatusInfo.STATUS_OPERATE;

        /// <summary>
        /// The IO-Link revision of the device on the port.
        /// </summary>
        public IOLinkRevision Revision
        {
            get => this._revision;
            private set
            {
                if (this._revision == value) return;
                this._revision = value;
                this.OnPropertyChanged(nameof(Revision));
            }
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
        /// The state of pin 2 where it is a digital input.
        /// </summary>
        public bool IQInputState
        {
            get => this._iqInputState;
            set
            {
                if (this._iqInputState == value) return;
                this._iqInputState = value;
                this.OnPropertyChanged(nameof(IQInputState));
            }
        }

        /// <summary>
        /// Raised when a device starts operating on the port, once the master's cycle has read its
        /// product id.
        /// </summary>
        public event Action DeviceOperating;

        /// <summary>
        /// Takes the product id of the device that starts operating; null where it could not be read.
        /// </summary>
        internal void SetDeviceOperating(string productId)
        {
            this.StoredDeviceInfo.ProductId = productId;
            this.DeviceOperating?.Invoke();
        }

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
            get => this._ioddInfo;
            set
            {
                this._ioddInfo = value;
                this.DeviceVariant = value?.SelectedVariant;
                this.DeviceName = value?.SelectedVariant?.Name?.Value ?? value?.SelectedIodd?.DeviceIdentity.DeviceName?.Value;
                this.OnPropertyChanged(nameof(IoddInfo));
                this.OnPropertyChanged(nameof(DeviceName));
                this.OnPropertyChanged(nameof(IoddModel));
                this.OnPropertyChanged(nameof(IoddModelSelected));
                this.NotifyIoddChanged();
            }
        }

        /// <summary>
        /// The catalog's device for the device found operating on the port, while the settings load
        /// IODDs automatically and the port has no IODD of this device; else null.
        /// </summary>
        public CatalogDevice_t FindIodd(IoddCatalog_t catalog)
        {
            if (!ApplicationSettings_t.Instance.LoadIoddAutomatically
                || (this.IoddModel?.DeviceIdentity.VendorId == this.StoredDeviceInfo.VendorId && this.IoddModel?.DeviceIdentity.DeviceId == this.StoredDeviceInfo.DeviceId))
                return null;
            return catalog.Find(this.StoredDeviceInfo.VendorId, this.StoredDeviceInfo.DeviceId, this.StoredDeviceInfo.ProductId,
                this.StoredDeviceInfo.Revision == IOLinkRevision.IOLinkRevision_1_1 ? IODDVersion.Version_1_1 : IODDVersion.Version_1_0);
        }

        #endregion
    }
}

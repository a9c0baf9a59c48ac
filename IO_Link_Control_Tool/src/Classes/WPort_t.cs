using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// A port of a wireless master. It has no wired status: its device is taken as operating
    /// while the master is online.
    /// </summary>
    public class WPort_t : PortBase_t
    {
        private IoddChangedEventArgs _ioddInfo;

        public WPort_t(byte portNumber, MasterConnectionBase_t masterConnection) : base(portNumber, masterConnection)
        {
            Name = $"Port {portNumber}";
            ServiceHandler = new PortHandler_t(this, masterConnection?.CommunicationInterface);
            IsduHandler = new IsduHandler_t(ServiceHandler);
            BlobHandler = new BlobHandler_t();
        }

        public override bool IsOperating => MasterConnection?.ConnectionState == ConnectionState.Online;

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
                this.NotifyIoddChanged();
            }
        }
    }
}

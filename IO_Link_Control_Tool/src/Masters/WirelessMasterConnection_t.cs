using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.Masters
{
    /// <summary>
    /// A wireless master: its ports are WPort_t, whose devices are reached without port
    /// configuration of the wired kind.
    /// </summary>
    public class WirelessMasterConnection_t : MasterConnectionBase_t
    {
        public WirelessMasterConnection_t(string communicationModuleName, ushort numberOfPorts, IWirelessCommunication communicationInterface)
            : base(communicationModuleName, numberOfPorts, communicationInterface)
        {
        }

        protected override PortBase_t CreatePort(byte portNumber) => new WPort_t(portNumber, this);
    }
}

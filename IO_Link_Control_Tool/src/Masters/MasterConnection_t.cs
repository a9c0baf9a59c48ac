using System;
using System.Linq;
using System.Text;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.Masters
{
    /// <summary>
    /// A master with wired ports (Port_t): besides process data and events its cycle brings each
    /// port its status.
    /// </summary>
    public class MasterConnection_t : MasterConnectionBase_t
    {
        // The device's Product ID parameter.
        private const ushort ProductIdIndex = 19;

        public MasterConnection_t(string communicationModuleName, ushort numberOfPorts, IWiredCommunication communicationInterface)
            : base(communicationModuleName, numberOfPorts, communicationInterface)
        {
        }

        public IWiredCommunication WiredCommunicationInterface => (IWiredCommunication)CommunicationInterface;

        /// <summary>
        /// The serial port the master is connected through, if its connection names one (the
        /// Modbus gateway settings use the same line while the master is offline).
        /// </summary>
        public string ComPorts =>
            CommunicationInterface.ConnectionConfiguration?.Serialize()?.Split(';')
                .FirstOrDefault(part => part.StartsWith("COM", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;

        protected override PortBase_t CreatePort(byte portNumber) => new Port_t(portNumber, this);

        protected override void ReadPortConfiguration(PortBase_t port)
        {
            if (port is Port_t wiredPort && Services[Service.GetPortConfiguration]
                && WiredCommunicationInterface.GetPortConfiguration(port.PortNumber, out var configuration) == Result_t.SuccessResult)
            {
                Post(() => wiredPort.SetConfiguration(configuration));
            }
        }

        protected override void UpdatePort(PortBase_t port)
        {
            if (port is Port_t wiredPort && Services[Service.GetPortStatus]
                && WiredCommunicationInterface.GetPortStatus(port.PortNumber, out var status, out var diagEntries) == Result_t.SuccessResult)
            {
                var startsOperating = status.PortStatus == StatusInfo.STATUS_OPERATE && wiredPort.CurrentStatus?.PortStatus != StatusInfo.STATUS_OPERATE;
                Post(() => wiredPort.SetStatus(status, diagEntries));
                // A device that starts operating is asked for its product id here, off the UI thread.
                if (startsOperating)
                {
                    var productId = wiredPort.ServiceHandler.ReadParameter(ProductIdIndex, 0, out var text, out _) == Result_t.SuccessResult && text != null
                        ? Encoding.UTF8.GetString(text).TrimEnd('\0') : null;
                    Post(() => wiredPort.SetDeviceOperating(productId));
                }

                // A digital input or output port shows the state of its C/Q line.
                if (status.PortStatus == StatusInfo.PortInDi && WiredCommunicationInterface.GetCQInput(port.PortNumber, out var input) == Result_t.SuccessResult)
                    Post(() => wiredPort.DigitalInputState = input);
                else if (status.PortStatus == StatusInfo.PortInDo && WiredCommunicationInterface.GetCQOutput(port.PortNumber, out var output) == Result_t.SuccessResult)
                    Post(() => wiredPort.DigitalOutputState = output);
                // So does a pin 2 that is a digital input with its I/Q line.
                if (wiredPort.Pin2Configuration == Pin2Configuration.DigitalInput && WiredCommunicationInterface.GetIQInput(port.PortNumber, out var iqInput) == Result_t.SuccessResult)
                    Post(() => wiredPort.IQInputState = iqInput?.FirstOrDefault() > 0);
            }

            base.UpdatePort(port);
        }
    }
}

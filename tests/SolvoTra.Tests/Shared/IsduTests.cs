using System.Linq;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ValueConverters;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.Tests.Iodd;
using Xunit;

namespace SolvoTra.Tests.Shared
{
    /// <summary>
    /// Parameters of the test sensor's description as the parameter view reads and writes them:
    /// elements, requests and IsduHandler_t over the app's PortHandler_t, to the simulated
    /// master's device on port 1.
    /// </summary>
    public class IsduTests : SimulatedMasterTest
    {
        readonly IOLinkDeviceDescriptionBase_t _iodd = IoddLoadingTests.LoadTestSensor();

        /// <summary>
        /// Connects as the app does and brings port 1 to operate; the handler of port 1.
        /// </summary>
        IsduHandler_t Operate()
        {
            Connect();
            Assert.Equal(Result_t.SuccessResult, _sti.SetPortConfiguration(1, new AutostartPortConfiguration_t()));
            Until(() => _master.IsOperating(0));
            return new IsduHandler_t(new PortHandler_t(new PortBase_t(1, null), _sti));
        }

        AbstractParameterBase_t Model(ushort index, int item) => (AbstractParameterBase_t)new VariableModel_t(_iodd, _iodd.VariableCollection.GetVariable(index)).Childs()[item];

        [Fact]
        public void AReadParameterLandsInItsElementAndIsFormatted()
        {
            var isdu = Operate();
            // The minimum cycle time of the direct parameter page, as the menus show it.
            var element = new ReadOnlyParameterElement_t { ParameterBase = Model(0, 2), ValueFormatter = new CycleTimeFormatter_t() };

            var response = (IsduResponse_t)isdu.IssueRequest(RequestFactory.CreateReadRequest(element));
            Assert.True(response.IsSuccess);
            Assert.Same(element, response.ElementBase);
            _iodd.SetIsduAnswer(response.IsduRequest.Index, response.IsduRequest.Subindex, IsduResponse.Read, response.Data, response.ErrorCode, response.AdditionalErrorCode);
            element.UpdateValue();

            Assert.Equal("2.3 ms", element.Value);
        }

        [Fact]
        public void ARefusalCarriesItsCodes()
        {
            var isdu = Operate();
            var refused = isdu.IssueRequest(new WriteRequest_t(0x40, 0, new byte[] { 0x07, 0xD0 }));
            Assert.True(refused.IsRequestFinished && !refused.IsSuccess);
            Assert.Equal((0x80, 0x30), (refused.ErrorCode, refused.AdditionalErrorCode));
        }

        [Fact]
        public void AButtonSendsItsSystemCommand()
        {
            var isdu = Operate();
            _master.Device(0).Write(0x40, 0, new byte[] { 0x01, 0xF4 });
            // "Restore factory settings" of the parameter menu.
            var button = _iodd.BuildMenuRole(UserRole.Specialist).SelectMany(menu => menu.Childs()).OfType<ButtonModel_t>().Single();

            Assert.True(isdu.IssueRequest(RequestFactory.CreateWriteRequest(new ButtonElement_t { ButtonModel = button })).IsSuccess);

            _master.Device(0).Read(0x40, 0, out var setpoint);
            Assert.Equal(new byte[] { 0x00, 0x64 }, setpoint);
        }
    }
}

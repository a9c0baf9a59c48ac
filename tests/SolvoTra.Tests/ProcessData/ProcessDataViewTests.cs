using System.Linq;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.Tests.Iodd;
using Xunit;

namespace SolvoTra.Tests.ProcessData
{
    /// <summary>
    /// The port tab's process data view as the port's IODD fills it (MasterPortUserControl calls
    /// SetIodd): the elements follow the layout in force, and input set on the port is decoded.
    /// </summary>
    public class ProcessDataViewTests
    {
        [Fact]
        public void ElementsFollowTheLayoutInForceAndShowTheDecodedInput()
        {
            var iodd = IoddLoadingTests.LoadTestSensor();
            var port = new PortBase_t(1, null) { IoddInfo = new IoddChangedEventArgs(iodd, null, null, null, null, null, null) };
            new ProcessDataControlViewModel_t { PortControl = port }.SetIodd();

            // The structure combo box reads every layout's name; mode 0 and its layout stay in force.
            Assert.Equal(new[] { "Distance", "Distance and quality" }, port.ProcessDataStructures.Select(s => s.Name));
            string Shown() => string.Join(";", port.ProcessDataInElements.Select(e => $"{e.Name}: {e.Value}"));
            port.ProcessDataInput = new byte[] { 0x01, 0x2C, 0xFF, 0xFF };
            Assert.Equal("Distance: 300", Shown());

            // The device reports mode 1: the record's items, the distance in its display format.
            iodd.SetIsduAnswer(64, 0, IsduResponse.Read, new byte[] { 1 }, 0, 0);
            port.ProcessDataInput = new byte[] { 0x03, 0xE8, 0x55, 0x01 };
            Assert.Equal("Distance: 100.0;Quality: 85;Switching signal: true", Shown());
            Assert.Equal("mm", port.ProcessDataInElements[0].ParameterBase.GetUnit());
        }
    }
}

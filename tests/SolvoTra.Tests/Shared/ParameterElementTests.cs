using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.Tests.Iodd;
using Xunit;

namespace SolvoTra.Tests.Shared
{
    /// <summary>
    /// Values entered in the parameter view's elements of the test sensor's description.
    /// </summary>
    public class ParameterElementTests
    {
        readonly IOLinkDeviceDescriptionBase_t _iodd = IoddLoadingTests.LoadTestSensor();

        AbstractParameterBase_t Model(ushort index) => new VariableModel_t(_iodd, _iodd.VariableCollection.GetVariable(index));

        [Fact]
        public void AValueOutOfRangeOrNotASingleValueIsRefused()
        {
            var threshold = new EditableParameterElement_t();
            threshold.Initialize(Model(65), Model(65).GetFormattedSingleValues(), Model(65).GetFormattedValueRanges());
            threshold.Value = "2000";
            Assert.Contains("-100 ... 1000", threshold.ErrorMessage);
            Assert.Equal(("100", ValueState.Read), (threshold.Value, threshold.ValueState));

            var mode = new FixedParameterElement_t();
            mode.Initialize(Model(64), Model(64).GetFormattedSingleValues(), null);
            mode.Value = "5";
            Assert.NotNull(mode.ErrorMessage);
            mode.SelectedValue = "Distance and quality";
            Assert.Equal((null, ValueState.Write), (mode.ErrorMessage, mode.ValueState));
            Assert.Equal(new byte[] { 1 }, new WriteRequest_t(mode).Data);
        }
    }
}

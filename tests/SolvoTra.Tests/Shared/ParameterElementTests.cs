/*
 * Checks how the parameter view's editable and fixed elements take values typed for the test
 * sensor's variables. Text out of range, or outside the list of single values, is refused. An item
 * of a record without subindex access is written as part of the whole record. Block transfer takes
 * only the elements that are checked. Each test builds its models fresh from the loaded
 * description.
 */
using System.IO;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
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

        /// <summary>
        /// Wraps the description's variable at the given index in a new model, so each call builds
        /// a separate model object for the same variable.
        /// </summary>
        AbstractParameterBase_t Model(ushort index) => new VariableModel_t(_iodd, _iodd.VariableCollection.GetVariable(index));

        [Fact]
        public void AValueOutOfRangeOrNotASingleValueIsRefused()
        {
            var threshold = new EditableParameterElement_t();
            threshold.Initialize(Model(65), Model(65).GetFormattedSingleValues(), Model(65).GetFormattedValueRanges());
            // 2000 lies above the upper bound 1000. The element therefore keeps its earlier "100"
            // in the read state and names the range in its error.
            threshold.Value = "2000";
            Assert.Contains("-100 ... 1000", threshold.ErrorMessage);
            Assert.Equal(("100", ValueState.Read), (threshold.Value, threshold.ValueState));

            var mode = new FixedParameterElement_t();
            mode.Initialize(Model(64), Model(64).GetFormattedSingleValues(), null);
            // 5 is not one of mode's single values, so it is refused. Picking a value by its text
            // then clears the error and marks the element for writing. The request encodes that
            // choice as byte 1.
            mode.Value = "5";
            Assert.NotNull(mode.ErrorMessage);
            mode.SelectedValue = "Distance and quality";
            Assert.Equal((null, ValueState.Write), (mode.ErrorMessage, mode.ValueState));
            Assert.Equal(new byte[] { 1 }, new WriteRequest_t(mode).Data);
        }

        [Fact]
        public void AnItemOfARecordWithoutSubindexAccessIsSetAndWrittenWithTheRecord()
        {
            // The sensor file is copied with subindex access switched off, loaded from the copy,
            // and the copy is deleted once the description is in memory.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, File.ReadAllText(IoddLoadingTests.TestSensorPath).Replace("subindexAccessSupported=\"true\"", "subindexAccessSupported=\"false\""));
            var iodd = IoddLoadingTests.LoadTestSensor(path);
            File.Delete(path);

            // As the menu view builds a record: its items go to the record as a whole.
            var config = new VariableModel_t(iodd, iodd.VariableCollection.GetVariable(66));
            var filter = new EditableParameterElement_t { Root = new ComplexElement_t { ParameterBase = config }, SubindexAccessDenied = true };
            filter.Initialize((AbstractParameterBase_t)config.Childs()[0], null, null);
            filter.Value = "7";
            Assert.Equal((null, ValueState.Write), (filter.ErrorMessage, filter.ValueState));
            var write = new WriteRequest_t(filter);
            // Subindex 0 addresses the record as a whole, so the item's 7 arrives as the first
            // data byte under the record's index 66.
            Assert.Equal((66, 0, 7), (write.Index, write.Subindex, write.Data[0]));
        }

        [Fact]
        public void BlockTransferTakesTheCheckedElementsOnly()
        {
            var threshold = new EditableParameterElement_t();
            threshold.Initialize(Model(65), null, null);
            // Only mode is checked, and threshold, left unchecked, is missing from the result.
            var mode = new FixedParameterElement_t { IsSelected = true };
            mode.Initialize(Model(64), null, null);
            var menu = new MenuStructureViewModel_t();
            menu.AllParameters.Add(threshold);
            menu.AllParameters.Add(mode);
            Assert.Equal(new ElementBase_t[] { mode }, menu.GetSelectedElements(MenuStructureViewModel_t.ParameterRestrictions.WritableOnly));
        }
    }
}

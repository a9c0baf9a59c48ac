/*
 * Builds menu trees per user role and variable models from the test sensor's IODD, as the
 * parameter screens do. It checks names, access, units, visibility and value conversion. The
 * models read state kept on the IODD, so an ISDU answer set after a menu was built changes what
 * that menu reports.
 */
using System.Linq;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IOLink.IODD.Types;
using Xunit;

namespace SolvoTra.Tests.Iodd
{
    /// <summary>
    /// The menu trees and parameter models the parameter screens build from the test sensor's IODD.
    /// </summary>
    public class IoddModelTests
    {
        [Fact]
        public void RolesGiveTheirOwnMenuTrees()
        {
            var iodd = IoddLoadingTests.LoadTestSensor();
            // The Service role gives what the test names maintenance.
            var observer = iodd.BuildMenuRole(UserRole.Observer);
            var maintenance = iodd.BuildMenuRole(UserRole.Service);

            Assert.Equal(new[] { "Identification", "Observation" }, observer.Select(m => m.GetName()));
            Assert.Equal(new[] { "Identification", "Parameter" }, maintenance.Select(m => m.GetName()));
            // Admin gets three top menus, one more than either role above.
            Assert.Equal(3, iodd.BuildMenuRole(UserRole.Admin).Count);

            // The observation menu has exactly one child: the threshold, read-only and in mm.
            var threshold = (VariableModel_t)observer[1].Childs().Single();
            Assert.Equal(Access.ReadOnly, threshold.GetAccessRights());
            Assert.Equal("mm", threshold.GetUnit());

            var parameter = maintenance[1].Childs();
            var advanced = Assert.IsType<MenuModel_t>(parameter[2]);
            var button = Assert.IsType<ButtonModel_t>(parameter[3]);
            Assert.Equal("Restore factory settings", button.GetName());
            // The button's raw data is 130, one of the two system command values the loading test
            // expects.
            Assert.Equal(new byte[] { 130 }, button.GetRawData());

            // The advanced menu shows once the device reports mode 1; its record expands.
            Assert.False(advanced.IsVisible());
            // Visibility is checked again after the answer to index 64, so it is evaluated on
            // query, not when the menu is built.
            iodd.SetIsduAnswer(64, 0, IsduResponse.Read, new byte[] { 1 }, 0, 0);
            Assert.True(advanced.IsVisible());
            var config = Assert.IsType<VariableModel_t>(advanced.Childs().Single());
            Assert.True(config.CanExpand());
            Assert.Equal(new[] { "Filter", "Invert", "Offset" }, config.Childs().Select(c => c.GetName()));
        }

        [Fact]
        public void ValuesAreFormattedAndCheckedOnInput()
        {
            var iodd = IoddLoadingTests.LoadTestSensor();
            // BuildVariableModels gives a flat list; the tests pick models by index.
            var models = iodd.BuildVariableModels().Cast<VariableModel_t>().ToList();
            var mode = models.Single(m => m.Index == 64);
            var threshold = models.Single(m => m.Index == 65);

            Assert.Equal("Distance", mode.GetFormattedValue());
            Assert.True(threshold.TrySetFormattedValue("-5", out _));
            // "-5" is encoded as two bytes, big end first: 0xFFFB is 65536-5.
            Assert.Equal(new byte[] { 0xFF, 0xFB }, threshold.GetRawData());
            // Text that index 16 cannot take is refused.
            Assert.False(models.Single(m => m.Index == 16).TrySetFormattedValue("x", out _));
        }
    }
}

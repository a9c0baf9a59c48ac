/*
 * Loads plugin libraries from the build output beside the test binaries and checks
 * PluginManager_t. The checks cover loading, removal and re-import through LoadUnknownPlugin,
 * matching a master plugin to a vendor, and refusing files that hold no plugin.
 */
using System;
using System.IO;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.IO_Link_Control_Tool.Classes;
using Xunit;

namespace SolvoTra.Tests.PluginManagement
{
    // The plugin libraries of the build lie beside the tests. Their plugin classes need WPF to
    // load, which these tests don't have: PluginManager_t finds them from the metadata.
    public class PluginManagerTests
    {
        const string Sio = "SolvoTra.Plugins.SIOConfiguration.dll";

        static string Library(string name) => Path.Combine(AppContext.BaseDirectory, name);

        [Fact]
        public void PluginOfTheBuildIsLoadedRemovedAndImported()
        {
            var manager = new PluginManager_t();
            // The list also holds a library that is no plugin; only the SIO library ends up among
            // MasterPlugins, and Plugins stays empty.
            manager.LoadPlugins(new[] { Library(Sio), Library("SolvoTra.IOLink.IODD.dll") });

            var plugin = Assert.Single(manager.MasterPlugins);
            Assert.Empty(manager.Plugins);
            Assert.Equal(Sio, plugin.LibraryName);
            // ReferencedAssemblies lists the plugin's references by file name.
            Assert.Contains("SolvoTra.ControlTool.SDK.dll", plugin.ReferencedAssemblies);

            manager.RemovePlugin(plugin, false);
            Assert.False(manager.IsPluginExists(Sio));

            // LoadUnknownPlugin yields the plugin that ImportPlugin takes back in.
            manager.ImportPlugin(PluginManager_t.LoadUnknownPlugin(Library(Sio)), false);
            Assert.True(manager.IsPluginExists(Sio));
        }

        [Fact]
        public void MasterPluginIsForMastersOfItsVendorOnly()
        {
            // What the SIO plugin's PluginType returns.
            IMasterPluginType pluginType = new SolvoTra.Plugins.SIOConfiguration.Models.PluginDescriptor_t();

            // The second argument is the same in both calls, so the vendor id alone decides:
            // 0x0286 is accepted, 0x0287 is not.
            Assert.True(PluginManager_t.IsForMaster(pluginType, 0x0286, 7));
            Assert.False(PluginManager_t.IsForMaster(pluginType, 0x0287, 7));
        }

        [Fact]
        public void FileWithoutPluginIsRefused()
        {
            var textFile = Path.GetTempFileName();
            File.WriteAllText(textFile, "no plugin");

            // An assembly without a plugin class and a plain text file both give null rather than
            // an exception.
            Assert.Null(PluginManager_t.LoadUnknownPlugin(Library("SolvoTra.ControlTool.SDK.dll")));
            Assert.Null(PluginManager_t.LoadUnknownPlugin(textFile));
            File.Delete(textFile);
        }
    }
}

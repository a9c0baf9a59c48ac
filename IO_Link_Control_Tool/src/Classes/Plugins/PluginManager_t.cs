using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Plugin;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The plugins the app knows: port plugins (Plugins) and master plugins (MasterPlugins).
    /// Instance loads those the settings list and those imported into the plugins directory
    /// (PluginManager_t.Settings.cs); the plugin window imports and removes them.
    /// </summary>
    public partial class PluginManager_t
    {
        private static PluginManager_t _instance;

        internal PluginManager_t()
        {
        }

        public static PluginManager_t Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PluginManager_t();
                    _instance.LoadConfiguredPlugins();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The port plugins.
        /// </summary>
        public List<Plugin_t> Plugins { get; } = new List<Plugin_t>();

        public List<Plugin_t> MasterPlugins { get; } = new List<Plugin_t>();

        partial void LoadConfiguredPlugins();

        /// <summary>
        /// Loads the plugin of each library; a library that holds none is passed over (the plugins
        /// directory holds the assemblies the plugins reference too), one that fails is logged.
        /// A library whose file name is known already is passed over as well.
        /// </summary>
        internal void LoadPlugins(IEnumerable<string> libraryPaths)
        {
            foreach (var path in libraryPaths)
            {
                if (IsPluginExists(Path.GetFileName(path))) continue;
                try
                {
                    var plugin = LoadUnknownPlugin(path);
                    if (plugin != null) ImportPlugin(plugin, false);
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.LogError($"Could not load the plugin library {path}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Whether a plugin of a library of this file name is known.
        /// </summary>
        public bool IsPluginExists(string libraryName)
        {
            return Plugins.Concat(MasterPlugins).Any(plugin => string.Equals(plugin.LibraryName, libraryName, StringComparison.OrdinalIgnoreCase));
        }

        /// <param name="save">Not used: every caller passes false, as a library imported into the
        /// plugins directory is found there at the next start.</param>
        public void ImportPlugin(Plugin_t plugin, bool save)
        {
            (plugin.IsMasterPlugin ? MasterPlugins : Plugins).Add(plugin);
        }

        /// <param name="save">Not used: every caller passes false.</param>
        public void RemovePlugin(Plugin_t plugin, bool save)
        {
            Plugins.Remove(plugin);
            MasterPlugins.Remove(plugin);
        }

        /// <summary>
        /// The master plugins for a master of this vendor and master id; a plugin that fails to
        /// tell which masters it is for is logged and left out.
        /// </summary>
        public List<Plugin_t> GetMasterPlugins(ushort vendorId, uint masterId)
        {
            var plugins = new List<Plugin_t>();
            foreach (var plugin in MasterPlugins)
            {
                try
                {
                    if (IsForMaster(plugin.MasterPluginType, vendorId, masterId)) plugins.Add(plugin);
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.LogError($"The plugin {plugin.TypeName} of {plugin.LibraryName} could not be loaded: {ex.Message}");
                }
            }
            return plugins;
        }

        /// <summary>
        /// A plugin is for the masters of its vendor; with a master id, for that master only.
        /// </summary>
        internal static bool IsForMaster(IMasterPluginType pluginType, ushort vendorId, uint masterId)
        {
            return pluginType != null && pluginType.VendorId == vendorId && (pluginType.MasterId == null || pluginType.MasterId == masterId);
        }

        /// <summary>
        /// The plugin of a library: its first public class that implements IMasterPlugin or
        /// IPortPlugin, found from the library's metadata without running its code, so a library
        /// is read before the assemblies it references are copied beside it. Null when the file
        /// holds no plugin (or is no .NET assembly at all); throws when it can't be read.
        /// </summary>
        public static Plugin_t LoadUnknownPlugin(string libraryPath)
        {
            using (var stream = File.OpenRead(libraryPath))
            using (var peReader = new PEReader(stream))
            {
                MetadataReader metadata;
                try
                {
                    if (!peReader.HasMetadata) return null;
                    metadata = peReader.GetMetadataReader();
                }
                catch (BadImageFormatException)
                {
                    return null;
                }
                if (!metadata.IsAssembly) return null;

                var contractNamespace = typeof(IMasterPlugin).Namespace;
                foreach (var typeHandle in metadata.TypeDefinitions)
                {
                    var type = metadata.GetTypeDefinition(typeHandle);
                    if ((type.Attributes & TypeAttributes.VisibilityMask) != TypeAttributes.Public) continue;
                    if ((type.Attributes & (TypeAttributes.Abstract | TypeAttributes.Interface)) != 0) continue;

                    foreach (var implementationHandle in type.GetInterfaceImplementations())
                    {
                        var contract = metadata.GetInterfaceImplementation(implementationHandle).Interface;
                        if (contract.Kind != HandleKind.TypeReference) continue;
                        var reference = metadata.GetTypeReference((TypeReferenceHandle)contract);
                        if (metadata.GetString(reference.Namespace) != contractNamespace) continue;

                        var contractName = metadata.GetString(reference.Name);
                        if (contractName != nameof(IMasterPlugin) && contractName != nameof(IPortPlugin)) continue;

                        var typeName = metadata.GetString(type.Namespace) + "." + metadata.GetString(type.Name);
                        var referencedAssemblies = metadata.AssemblyReferences
                            .Select(handle => metadata.GetString(metadata.GetAssemblyReference(handle).Name) + ".dll")
                            .ToList();
                        return new Plugin_t(libraryPath, typeName, contractName == nameof(IMasterPlugin), referencedAssemblies);
                    }
                }
                return null;
            }
        }
    }
}

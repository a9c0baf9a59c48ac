using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Plugin;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// A plugin class found in a library file: an IMasterPlugin or an IPortPlugin. It is found
    /// from the library's metadata (PluginManager_t.LoadUnknownPlugin); the library's code is
    /// loaded only when the class is first used, into a load context of its own.
    /// </summary>
    public class Plugin_t
    {
        private PluginLoadContext_t _context;
        private Type _type;
        private IMasterPluginType _masterPluginType;

        internal Plugin_t(string libraryPath, string typeName, bool isMasterPlugin, List<string> referencedAssemblies)
        {
            LibraryPath = libraryPath;
            TypeName = typeName;
            IsMasterPlugin = isMasterPlugin;
            ReferencedAssemblies = referencedAssemblies;
        }

        public string LibraryName => Path.GetFileName(LibraryPath);

        public string LibraryPath { get; }

        /// <summary>
        /// The full name of the plugin class.
        /// </summary>
        internal string TypeName { get; }

        /// <summary>
        /// True for an IMasterPlugin, false for an IPortPlugin.
        /// </summary>
        public bool IsMasterPlugin { get; }

        /// <summary>
        /// The files of the assemblies the library references, relative to its folder
        /// ("Name.dll"); the import copies those it finds beside the chosen file.
        /// </summary>
        public List<string> ReferencedAssemblies { get; }

        /// <summary>
        /// The plugin class, loaded from the library on first use.
        /// </summary>
        internal Type Type
        {
            get
            {
                if (_type == null)
                {
                    if (_context == null) _context = new PluginLoadContext_t(LibraryPath);
                    _type = _context.LoadLibrary().GetType(TypeName, true);
                }
                return _type;
            }
        }

        public string Author => Type.Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

        public string Version => Type.Assembly.GetName().Version?.ToString() ?? string.Empty;

        /// <summary>
        /// A new instance of the plugin class.
        /// </summary>
        public object CreateInstance() => Activator.CreateInstance(Type);

        /// <summary>
        /// The masters a master plugin is for, as an instance of it tells; that instance is made
        /// for this only (not initialized, so not disposed either).
        /// </summary>
        internal IMasterPluginType MasterPluginType
        {
            get
            {
                if (_masterPluginType == null) _masterPluginType = ((IMasterPlugin)CreateInstance()).PluginType;
                return _masterPluginType;
            }
        }
    }
}

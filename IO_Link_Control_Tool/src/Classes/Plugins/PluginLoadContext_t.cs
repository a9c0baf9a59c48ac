using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The load context of one plugin library. An assembly the app has itself (the SDK with the
    /// plugin contracts, the framework) comes from the default context, so a plugin's
    /// IMasterPlugin is the app's; any other is looked for beside the library. Assemblies are
    /// read from their files into memory, so the files stay free to be deleted or replaced, as
    /// the plugin window does when it removes or imports a library again.
    /// </summary>
    internal sealed class PluginLoadContext_t : AssemblyLoadContext
    {
        private readonly string _libraryPath;

        public PluginLoadContext_t(string libraryPath) : base(Path.GetFileName(libraryPath))
        {
            _libraryPath = libraryPath;
            // Resolving runs only after the default context has not found the assembly.
            Resolving += (context, name) =>
            {
                var path = Path.Combine(Path.GetDirectoryName(_libraryPath), name.Name + ".dll");
                return File.Exists(path) ? LoadFile(path) : null;
            };
        }

        public Assembly LoadLibrary() => LoadFile(_libraryPath);

        private Assembly LoadFile(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return LoadFromStream(stream);
            }
        }
    }
}

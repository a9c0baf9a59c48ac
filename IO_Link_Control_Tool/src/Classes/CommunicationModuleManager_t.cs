using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SolvoTra.ControlTool.SDK.Communication;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The communication modules the program can reach masters through: those the settings list
    /// (ApplicationSettings_t.Modules, SolvoTra.STIWrapper.dll from the program's folder) and the
    /// assemblies in the communication module folder. Loaded once, when first asked for.
    /// </summary>
    public sealed class CommunicationModuleManager_t
    {
        private static CommunicationModuleManager_t _instance;

        public static CommunicationModuleManager_t Instance => _instance ??= new CommunicationModuleManager_t();

        public List<CommunicationModul_t> Modules { get; } = new List<CommunicationModul_t>();

        private CommunicationModuleManager_t()
        {
            var settings = ApplicationSettings_t.Instance;
            foreach (var module in settings.Modules)
            {
                // A saved path that no longer exists is looked for in the program's folder.
                var path = File.Exists(module.Path) ? module.Path : System.IO.Path.Combine(AppContext.BaseDirectory, module.Name ?? string.Empty);
                LoadModule(path);
            }

            if (Directory.Exists(settings.CommunicationModuleDirectoryPath))
            {
                foreach (var path in Directory.GetFiles(settings.CommunicationModuleDirectoryPath, "*.dll")) LoadModule(path);
            }
        }

        /// <summary>
        /// Adds the module in the assembly at the path; an assembly without a communication type,
        /// or one that fails to load, is logged and left out.
        /// </summary>
        private void LoadModule(string path)
        {
            try
            {
                var assembly = Assembly.LoadFrom(path);
                var name = assembly.GetName().Name;
                if (Modules.Exists(x => x.Name.Equals(name))) return;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(type => type != null).ToArray();
                }

                var communicationType = types.FirstOrDefault(type => IsCreatable(type, typeof(IUnifiedCommunication)));
                var propertiesType = types.FirstOrDefault(type => IsCreatable(type, typeof(IConnectionPropertiesUserControl)));
                if (communicationType == null)
                {
                    MessageLogger.Instance.LogError($"The assembly {path} holds no communication module.");
                    return;
                }

                Modules.Add(new CommunicationModul_t(name, communicationType, propertiesType));
            }
            catch (Exception ex)
            {
                MessageLogger.Instance.LogError($"Loading the communication module {path} failed with error message: {ex.Message}.");
            }
        }

        private static bool IsCreatable(Type type, Type contract) =>
            type.IsClass && !type.IsAbstract && contract.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
    }
}

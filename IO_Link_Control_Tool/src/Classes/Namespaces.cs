// Namespaces that files of the app import (ApplicationSettings, Identity_t, SettingsWindow) but take no type
// from. A namespace exists only while it holds a type, so each holds an empty internal one.
namespace SolvoTra.IO_Link_Control_Tool.Resources.Strings
{
    internal static class StringsNamespace
    {
    }
}

namespace SolvoTra.IO_Link_Control_Tool.ConfigFile
{
    internal static class ConfigFileNamespace
    {
    }
}

namespace SolvoTra.IO_Link_Control_Tool.Properties
{
    internal static class PropertiesNamespace
    {
    }
}

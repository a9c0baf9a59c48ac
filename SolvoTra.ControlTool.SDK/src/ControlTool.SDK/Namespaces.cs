// Namespaces of the SDK that some files import (ApplicationSettings, MasterPortUserControl,
// SIOConfigurationControl) but take no type from. A namespace exists for a referencing assembly
// only while it holds a type, so each holds an empty internal one.
namespace SolvoTra.ControlTool.SDK.Classes
{
    internal static class ClassesNamespace
    {
    }
}

namespace SolvoTra.ControlTool.SDK.Extensions
{
    internal static class ExtensionsNamespace
    {
    }
}

namespace SolvoTra.ControlTool.SDK.GUITypes
{
    internal static class GuiTypesNamespace
    {
    }
}

namespace SolvoTra.ControlTool.SDK.LocalTypes
{
    internal static class LocalTypesNamespace
    {
    }
}

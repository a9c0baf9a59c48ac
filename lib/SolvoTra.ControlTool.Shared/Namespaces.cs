// Namespaces of this library that some files import (ApplicationSettings, MenuStructureViewModel_t,
// MasterPortUserControl, SIOConfigurationControlViewModel_t) but take no type from. A namespace
// exists for a referencing assembly only while it holds a type, so each holds an empty internal one.
namespace SolvoTra.ControlTool.Shared.Interfaces
{
    internal static class InterfacesNamespace
    {
    }
}

namespace SolvoTra.ControlTool.Shared.Resources.Strings
{
    internal static class StringsNamespace
    {
    }
}

namespace SolvoTra.ControlTool.Shared.Types
{
    internal static class TypesNamespace
    {
    }
}

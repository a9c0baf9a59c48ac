/*
 * Serves as the top node, with a resource-provided name, over a get-only observable collection of
 * master connections that callers fill.
 */
using System;
using System.Collections.ObjectModel;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class RootItem_t
    {
        public string Name
        {
            get => TextResources.rootItemString;
        }

        public ObservableCollection<MasterConnectionBase_t> Masters { get; } = new ObservableCollection<MasterConnectionBase_t>();
    }
}

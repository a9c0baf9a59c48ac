namespace SolvoTra.IOLink.IODD.Types
{
    using System.Collections.Generic;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Models;

    public partial class IOLinkDeviceDescriptionBase_t
    {
        /// <summary>
        /// The top level menus of the role's menu set in IODD order; empty when the description
        /// has no menu set for the role. Every call builds new models over the same variables.
        /// </summary>
        public List<TopLevelMenuModel_t> BuildMenuRole(UserRole role)
        {
            var menus = new List<TopLevelMenuModel_t>();
            if (!RoleMenuSets.TryGetValue(role, out var set)) return menus;
            foreach (var entry in set)
            {
                if (Menus.TryGetValue(entry.Value, out var menu))
                    menus.Add(new TopLevelMenuModel_t(entry.Key, new MenuModel_t(this, menu, null)));
            }
            return menus;
        }

        /// <summary>
        /// A model of every variable, by index.
        /// </summary>
        public List<AbstractModelBase_t> BuildVariableModels()
        {
            return VariableCollection.Variables.OrderBy(v => v.Index)
                .Select(v => (AbstractModelBase_t)new VariableModel_t(this, v)).ToList();
        }

        /// <summary>
        /// A model of every process data layout, in IODD order.
        /// </summary>
        public List<ProcessDataLayoutModel_t> BuildProcessDataLayouts()
        {
            return ProcessDataCollection.Select(pd => new ProcessDataLayoutModel_t(this, pd)).ToList();
        }
    }
}

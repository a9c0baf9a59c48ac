namespace SolvoTra.IOLink.IODD.Models
{
    using System;
    using System.Collections.Generic;
    using SolvoTra.IOLink.IODD.Datatypes;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// A menu of the description with the condition of the reference that leads to it.
    /// </summary>
    [Serializable]
    public class MenuModel_t : AbstractModelBase_t, ITreeElement
    {
        /// <summary>
        /// Menus nested deeper than this (a menu referring to itself) are left out.
        /// </summary>
        const int MaxDepth = 16;
        readonly IOLinkDeviceDescriptionBase_t _iodd;
        readonly int _depth;

        public MenuModel_t(IOLinkDeviceDescriptionBase_t iodd, Menu_t menu, Condition_t condition, int depth = 0)
        {
            _iodd = iodd;
            Menu = menu;
            Condition = condition;
            _depth = depth;
        }

        public Menu_t Menu { get; }

        /// <summary>
        /// Null when the menu is always shown.
        /// </summary>
        public Condition_t Condition { get; }

        public override string GetName() => Menu.Name?.Value ?? Menu.Id;

        public bool IsVisible() => Condition == null || Condition.IsConditionMet();

        /// <summary>
        /// The entries in IODD order: submenus, variables, record items, array elements, and a
        /// button for each button of a variable reference. References to unknown variables or
        /// menus are left out.
        /// </summary>
        public override List<AbstractModelBase_t> Childs()
        {
            var childs = new List<AbstractModelBase_t>();
            foreach (var item in Menu.Items)
            {
                if (item.Kind == "MenuRef")
                {
                    if (_depth < MaxDepth && _iodd.Menus.TryGetValue(item.MenuId ?? string.Empty, out var menu))
                        childs.Add(new MenuModel_t(_iodd, menu, item.Condition, _depth + 1));
                    continue;
                }
                var variable = _iodd.VariableCollection.GetVariable(item.VariableId ?? string.Empty);
                if (variable == null) continue;
                if (item.Kind == "RecordItemRef")
                {
                    if (variable.Datatype is Record_t record && record.GetRecordItem(item.Subindex) is RecordItem_t recordItem)
                        childs.Add(new RecordItemModel_t(_iodd, variable, recordItem, item.DisplayInfo, item.AccessRightRestriction));
                    else if (variable.Datatype is Array_t array && array.GetItem(item.Subindex) != null)
                        childs.Add(new ArrayItemModel_t(_iodd, variable, item.Subindex, item.DisplayInfo, item.AccessRightRestriction));
                }
                else if (item.Buttons.Count > 0)
                {
                    item.Buttons.ForEach(button => childs.Add(new ButtonModel_t(variable, button)));
                }
                else
                {
                    childs.Add(new VariableModel_t(_iodd, variable, item.DisplayInfo, item.AccessRightRestriction));
                }
            }
            return childs;
        }
    }

    /// <summary>
    /// One menu of a role's menu set (identification, parameter, observation, diagnosis).
    /// </summary>
    [Serializable]
    public class TopLevelMenuModel_t : AbstractModelBase_t, ITreeElement
    {
        public TopLevelMenuModel_t(string kind, MenuModel_t menuModel)
        {
            Kind = kind;
            MenuModel = menuModel;
        }

        /// <summary>
        /// The IODD element of the menu set, e.g. IdentificationMenu.
        /// </summary>
        public string Kind { get; }
        public MenuModel_t MenuModel { get; }

        /// <summary>
        /// The kind without "Menu", e.g. "Identification", for menus the IODD gives no name.
        /// </summary>
        public override string GetName() => Kind.EndsWith("Menu") ? Kind.Substring(0, Kind.Length - 4) : Kind;

        public override List<AbstractModelBase_t> Childs() => MenuModel.Childs();

        public bool IsVisible() => MenuModel.IsVisible();
    }
}

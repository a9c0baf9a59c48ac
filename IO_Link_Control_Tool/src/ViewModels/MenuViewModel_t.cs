/*
 * MenuViewModel_t is one node of a menu tree that holds a menu model, its items and its child
 * menus. AddSubMenus stores the children and wraps them in a collection view that shows only
 * children whose model reports itself visible. Refresh updates every child before re-filtering its
 * own view, so visibility deeper in the tree is settled first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Models;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class MenuViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// Holds every child, visible or not; the view only filters it.
        /// </summary>
        private readonly List<MenuViewModel_t> _originalSubMenuCollection = new List<MenuViewModel_t>();
        private List<AbstractModelBase_t> _items = new List<AbstractModelBase_t>();
        private AbstractModelBase_t _menuModel;
        private string _name;

        /// <summary>
        /// Stays null until AddSubMenus runs, which is why Refresh checks it.
        /// </summary>
        private ICollectionView _subMenuCollectionView = null;

        public List<AbstractModelBase_t> Items
        {
            get => _items;
            set => _items = value;
        }

        public ICollectionView SubMenuCollectionView
        {
            get { return _subMenuCollectionView; }
        }

        public List<MenuViewModel_t> OriginalMenuCollection
        {
            get { return _originalSubMenuCollection; }
        }

        public AbstractModelBase_t MenuModel
        {
            get => _menuModel;
            set => _menuModel = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private bool VisibilityFilter(object item)
        {
            if (item == null) return false;

            if (item.GetType() != typeof(MenuViewModel_t)) return false;

            return ((MenuViewModel_t) item).IsVisible();
        }

        public void Refresh()
        {
            foreach (var subMenu in OriginalMenuCollection) subMenu.Refresh();

            if (SubMenuCollectionView != null) SubMenuCollectionView.Refresh();
        }

        /// <summary>
        /// _menuModel must implement ITreeElement, or the cast throws.
        /// </summary>
        public bool IsVisible()
        {
            return ((ITreeElement) _menuModel).IsVisible();
        }

        public List<AbstractModelBase_t> Childs()
        {
            return _items;
        }

        public void AddSubMenus(List<MenuViewModel_t> subMenuCollection)
        {
            foreach (var menuViewModel in subMenuCollection) _originalSubMenuCollection.Add(menuViewModel);

            // The view wraps the list itself, which raises no change events, so children added by
            // later calls appear only after Refresh.
            _subMenuCollectionView = CollectionViewSource.GetDefaultView(OriginalMenuCollection);
            _subMenuCollectionView.Filter = VisibilityFilter;
        }
    }
}

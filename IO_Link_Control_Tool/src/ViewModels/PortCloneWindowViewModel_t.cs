/*
 * Defines a selectable entry for one port to clone to, and a window view model holding an
 * observable list of such entries plus a list of port names.
 */
using System;
using System.Collections.ObjectModel;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Resources;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    class CloneToPortModel_t : ViewModelBase_t
    {
        private bool _isSelected;

        public readonly byte PortNumber;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Shows the stored number less one, so a model built with port number 3 is labeled with 2.
        /// </summary>
        public override string ToString()
        {
            return string.Format(TextResources.PortNameTextBlock, (PortNumber - 1).ToString());
        }

        public CloneToPortModel_t(byte portNumber)
        {
            PortNumber = portNumber;
        }
    }

    public class PortCloneWindowViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// Both collections are initialized inline, so they are never null unless replaced through
        /// the setters.
        /// </summary>
        internal ObservableCollection<CloneToPortModel_t> Ports { get; set; } = new ObservableCollection<CloneToPortModel_t>();

        internal ObservableCollection<string> SelectablePorts { get; set; } = new ObservableCollection<string>();
    }
}

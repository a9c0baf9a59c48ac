using System;
using System.Collections.ObjectModel;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    public sealed class ProcessDataControlViewModel_t : ViewModelBase_t
    {
        #region instance variables

        private PortBase_t _portControl;

        #endregion

        public PortBase_t PortControl
        {
            get => _portControl;
            set => _portControl = value;
        }


        /// <summary>
        /// An ObservableCollection raises change notifications, so views bound to it follow added
        /// and removed structures without a manual refresh.
        /// </summary>
        public ObservableCollection<ProcessDataStructure_t> ProcessDataStructures =
            new ObservableCollection<ProcessDataStructure_t>();

        private void IoddModel_ProcessDataConditionChanged(object sender, EventArgs e)
        {
        }
    }
}

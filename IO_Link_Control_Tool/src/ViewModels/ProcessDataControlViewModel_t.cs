using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Models;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.IO_Link_Control_Tool.Classes;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    public sealed class ProcessDataControlViewModel_t : ViewModelBase_t
    {
        #region instance variables

        private PortBase_t _portControl;
        private IOLinkDeviceDescriptionBase_t _iodd;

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

        /// <summary>
        /// Fills the port's structures from the layouts of its IODD and its elements from the
        /// layout in force; without an IODD everything stays empty.
        /// </summary>
        public void SetIodd()
        {
            Reset();
            _iodd = _portControl?.IoddModel;
            if (_iodd == null) return;
            _iodd.BuildProcessDataLayouts().ForEach(layout => _portControl.ProcessDataStructures.Add(new ProcessDataStructure_t(layout)));
            _iodd.ConditionalVariableChanged += IoddModel_ProcessDataConditionChanged;
            IoddModel_ProcessDataConditionChanged(_iodd, EventArgs.Empty);
        }

        public override void Reset()
        {
            if (_iodd != null) _iodd.ConditionalVariableChanged -= IoddModel_ProcessDataConditionChanged;
            _iodd = null;
            _portControl?.ProcessDataStructures.Clear();
            _portControl?.ProcessDataInElements.Clear();
            _portControl?.ProcessDataOutElements.Clear();
        }

        private void IoddModel_ProcessDataConditionChanged(object sender, EventArgs e)
        {
            // The first layout whose condition holds is in force, the one the IODD decodes the
            // input by (GetActiveProcessData).
            ProcessDataLayoutModel_t layout = _portControl.ProcessDataStructures.FirstOrDefault(structure => structure.IsActive)?.ProcessDataLayout;
            FillElements(_portControl.ProcessDataInElements, layout?.ProcessDataInModel);
            FillElements(_portControl.ProcessDataOutElements, layout?.ProcessDataOutModel);
        }

        /// <summary>
        /// One row per item of a record or array, under a root holding the whole process data so
        /// an edited item sends all of it; input rows are read-only.
        /// </summary>
        private static void FillElements(ObservableCollection<ElementBase_t> elements, ProcessDataModel_t model)
        {
            elements.Clear();
            if (model == null) return;
            ComplexElement_t root = model.CanExpand() ? new ComplexElement_t { ParameterBase = model } : null;
            foreach (AbstractParameterBase_t item in root != null ? model.Childs() : new List<AbstractModelBase_t> { model })
            {
                elements.Add(item.CanWrite() ? MenuStructureViewModel_t.CreateParameterViewModel(item, root) : new ReadOnlyParameterElement_t { ParameterBase = item, Root = root });
            }
        }
    }
}

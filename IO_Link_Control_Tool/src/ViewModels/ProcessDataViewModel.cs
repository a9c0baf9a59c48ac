/*
 * Wraps a process data parameter model for display and editing, and adds two specialised wrappers
 * that also expose the model's allowed values. Callers set the model through Initialize before
 * reading any property, because every property getter reads it. Text entered in the Value setter
 * goes to the model, which checks it. On success the view is told to refresh the Value, and
 * OnValueChanged subscribers are notified. The two subclasses pick the value-range and
 * single-value lists that match the model's concrete type.
 */
using System;
using System.Collections.Generic;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IOLink.IODD.Models;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    public class ProcessDataViewModel_t : ViewModelBase_t
    {
        public string Name
        {
            get
            {
                return _processDataModel.GetName();
            }
        }
        public string Value
        {
            get
            {
                // A null or empty formatted value is shown as an empty string, so bindings never
                // receive null.
                string val = _processDataModel.GetFormattedValue();
                return (string.IsNullOrEmpty(val) ? string.Empty : val);
            }
            set
            {
                // The model checks and converts the text. If it is rejected, its error message is
                // thrown, so the refresh and OnValueChanged below run only after a successful set.
                if (!(_processDataModel.TrySetFormattedValue(value, out var errMsg)))
                {
                    throw new Exception(errMsg);
                }
                UpdateValue();
                OnValueChanged?.Invoke(this, new EventArgs());
            }
        }

        public string Unit
        {
            get
            {
                string val = ((IDisplayFormat)_processDataModel).GetUnit();
                // Puts a non-empty unit in square brackets, for example "mA" becomes "[mA]". No
                // unit gives an empty string.
                return (string.IsNullOrEmpty(val) ? string.Empty : $"[{((IDisplayFormat)_processDataModel).GetUnit()}]");
            }
        }

        public AbstractParameterBase_t ProcessDataModel { get => _processDataModel; set => _processDataModel = value; }
        AbstractParameterBase_t _processDataModel;

        /// <summary>
        /// Raises a change notification for Value so bindings read the formatted value from the
        /// model again.
        /// </summary>
        public void UpdateValue()
        {
            OnPropertyChanged("Value");
        }

        public virtual void Initialize(AbstractParameterBase_t processDataModel)
        {
            // Rejects null at once, so the getters never read a missing model.
            _processDataModel = processDataModel ?? throw new ArgumentNullException(nameof(processDataModel));
        }

        public event EventHandler OnValueChanged;
    }


    public sealed class ProcessDataViewSimpleModel_t : ProcessDataViewModel_t
    {
        public System.Collections.ObjectModel.ObservableCollection<string> ValueRanges { get => _valueRanges; set => _valueRanges = value; }
        System.Collections.ObjectModel.ObservableCollection<string> _valueRanges = new System.Collections.ObjectModel.ObservableCollection<string>();

        /// <summary>
        /// Stores the model, then adds one display string per value range. Entries are appended to
        /// the current collection, so a second call adds them again.
        /// </summary>
        public override void Initialize(AbstractParameterBase_t processDataModel)
        {
            ProcessDataModel = processDataModel;

            List<ValueRangeModel_t> valueRanges;
            if (processDataModel is ProcessRecordItemDataModel_t itemModel)
            {
                valueRanges = itemModel.GetFormattedValueRanges();
            }
            else if (processDataModel is ProcessArrayItemDataModel_t arrayModel)
            {
                valueRanges = arrayModel.GetFormattedValueRanges();
            }
            else
            {
                // Any model that is neither a record item nor an array item is cast here, and a
                // type outside these three makes the cast throw InvalidCastException.
                var dataModel = (ProcessDataModel_t)processDataModel;
                valueRanges = dataModel.GetFormattedValueRanges();
            }

            foreach (var valueRange in valueRanges)
            {
                ValueRanges.Add(valueRange.ToString());
            }
        }
    }

    public sealed class ProcessDataViewSingleValueModel_t : ProcessDataViewModel_t
    {
        public System.Collections.ObjectModel.ObservableCollection<ViewModelBase_t> ValueOptions { get => _valueOptions; set => _valueOptions = value; }
        System.Collections.ObjectModel.ObservableCollection<ViewModelBase_t> _valueOptions = new System.Collections.ObjectModel.ObservableCollection<ViewModelBase_t>();

        public bool HasValueRanges
        {
            get => _hasValueRanges;
            set
            {
                _hasValueRanges = value;
                OnPropertyChanged(nameof(HasValueRanges));
            }
        }
        bool _hasValueRanges;

        /// <summary>
        /// Fills ValueOptions with one view model per single value, followed by one per value
        /// range, keeping the order the model returns.
        /// </summary>
        public override void Initialize(AbstractParameterBase_t processDataModel)
        {
            ProcessDataModel = processDataModel;

            List<SingleValueModel_t> singleValues;
            List<ValueRangeModel_t> valueRanges;
            if (processDataModel is ProcessRecordItemDataModel_t itemModel)
            {
                singleValues = itemModel.GetFormattedSingleValues();
                valueRanges = itemModel.GetFormattedValueRanges();
            }
            else if (processDataModel is ProcessArrayItemDataModel_t arrayModel)
            {
                singleValues = arrayModel.GetFormattedSingleValues();
                valueRanges = arrayModel.GetFormattedValueRanges();
            }
            else
            {
                var dataModel = (ProcessDataModel_t)processDataModel;
                singleValues = dataModel.GetFormattedSingleValues();
                valueRanges = dataModel.GetFormattedValueRanges();
            }

            foreach (var singleValue in singleValues)
            {
                ValueOptions.Add(new SingleValueViewModel_t(singleValue));
            }

            foreach(var valueRange in valueRanges)
            {
                ValueOptions.Add(new ValueRangeViewModel_t(valueRange));
            }
            // Assigns the field directly, so unlike the property setter this raises no
            // HasValueRanges change notification.
            _hasValueRanges = valueRanges.Count > 0;
        }
    }
}

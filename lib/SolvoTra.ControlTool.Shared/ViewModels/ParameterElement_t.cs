using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolvoTra.ControlTool.Shared.ValueConverters;
using SolvoTra.IOLink.IODD.Models;

namespace SolvoTra.ControlTool.Shared.ViewModels
{
    /// <summary>
    /// A single value parameter: a variable, record item or array element. An entered text is
    /// taken only when the description allows it (access, single values, ranges); then it is held
    /// in the description's variable as the value to write (ValueState.Write). A refused text
    /// leaves the value and shows the reason in ErrorMessage.
    /// </summary>
    [Serializable]
    public abstract class ParameterElement_t : ElementBase_t
    {
        private bool _isSelected;
        private ValueState _valueState = ValueState.Read;
        private List<ValueRangeModel_t> _valueRanges = new List<ValueRangeModel_t>();

        /// <summary>
        /// The record or array this element is an item of, or null.
        /// </summary>
        public ComplexElement_t Root { get; set; }

        public bool HasRoot => Root != null;

        /// <summary>
        /// True for an item of a record or array that the device reads and writes only as a
        /// whole; its requests then go to the whole variable (subindex 0).
        /// </summary>
        public bool SubindexAccessDenied { get; set; }

        /// <summary>
        /// Shows the value in a form of its own instead of the description's display format.
        /// </summary>
        public IValueFormatter ValueFormatter { get; set; }

        /// <summary>
        /// The single values' texts offered for choice.
        /// </summary>
        public ObservableCollection<string> Values { get; } = new ObservableCollection<string>();

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public ValueState ValueState
        {
            get => _valueState;
            private set
            {
                if (_valueState == value) return;
                _valueState = value;
                OnPropertyChanged(nameof(ValueState));
            }
        }

        public ushort Index => GetIndex();

        public byte Subindex => GetSubindex();

        public string Unit => ParameterBase?.GetUnit() ?? string.Empty;

        public override bool IsReadable => SubindexAccessDenied ? Root?.IsReadable ?? false : base.IsReadable;

        public override bool IsWriteable => SubindexAccessDenied ? Root?.IsWriteable ?? false : base.IsWriteable;

        public override string Value
        {
            get => (ValueFormatter != null ? ValueFormatter.Format(ParameterBase?.GetRawData()) : ParameterBase?.GetFormattedValue()) ?? string.Empty;
            set
            {
                if (TrySetValue(value, out var errorMessage))
                {
                    SetErrorMessage(null);
                    ValueState = ValueState.Write;
                }
                else
                {
                    SetErrorMessage(errorMessage);
                }
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Takes the parameter and what it may be set to; either list may be null.
        /// </summary>
        public virtual void Initialize(AbstractParameterBase_t parameterBase, List<SingleValueModel_t> singleValues, List<ValueRangeModel_t> valueRanges)
        {
            ParameterBase = parameterBase;
            Values.Clear();
            singleValues?.ForEach(singleValue => Values.Add(singleValue.Name));
            _valueRanges = valueRanges ?? new List<ValueRangeModel_t>();
        }

        /// <summary>
        /// The value shown is again the one the program holds from the device.
        /// </summary>
        public override void UpdateValue()
        {
            ValueState = ValueState.Read;
            base.UpdateValue();
        }

        private bool TrySetValue(string text, out string errorMessage)
        {
            errorMessage = null;
            if (ParameterBase == null)
            {
                errorMessage = "The element has no parameter.";
                return false;
            }
            // A text in the formatter's form is stored as its octets, if the parameter may be written.
            if (ValueFormatter != null && IsWriteable && ValueFormatter.TryParse(text, out var data)
                && ParameterBase.Variable != null && ParameterBase.Variable.SetRawData(ParameterBase.Subindex, data))
                return true;
            if (ParameterBase.TrySetFormattedValue(text, out errorMessage, IsWriteable)) return true;
            var allowed = Values.Concat(_valueRanges.Select(range => range.ToString())).ToList();
            if (allowed.Count > 0) errorMessage += $" Allowed: {string.Join(", ", allowed)}.";
            return false;
        }
    }

    /// <summary>
    /// A parameter the device only lets read.
    /// </summary>
    [Serializable]
    public sealed class ReadOnlyParameterElement_t : ParameterElement_t
    {
        public override bool IsWriteable => false;
    }

    /// <summary>
    /// A parameter edited as free text, checked against its value ranges.
    /// </summary>
    [Serializable]
    public sealed class EditableParameterElement_t : ParameterElement_t
    {
    }

    /// <summary>
    /// A parameter with single values and value ranges: a single value is chosen or a value in
    /// a range typed.
    /// </summary>
    [Serializable]
    public sealed class RangesParameterElement_t : ParameterElement_t
    {
    }

    /// <summary>
    /// A parameter set only to one of its single values, chosen by their texts.
    /// </summary>
    [Serializable]
    public sealed class FixedParameterElement_t : ParameterElement_t
    {
        /// <summary>
        /// The single value's text of the value, null when the value is none of them.
        /// </summary>
        public string SelectedValue
        {
            get => Values.Contains(Value) ? Value : null;
            set
            {
                if (value == null || value == SelectedValue) return;
                Value = value;
                OnPropertyChanged(nameof(SelectedValue));
            }
        }

        public override void UpdateValue()
        {
            base.UpdateValue();
            OnPropertyChanged(nameof(SelectedValue));
        }
    }

    /// <summary>
    /// The process data output length of the direct parameter page (subindex 7): bit 7 tells
    /// octets from bits, bits 0-4 the length (octets: length + 1).
    /// </summary>
    [Serializable]
    public class ProcessDataElement_t : ParameterElement_t
    {
        public override string Value
        {
            get
            {
                var data = ParameterBase?.GetRawData();
                if (data == null || data.Length != 1) return string.Empty;
                var length = data[0] & 0x1F;
                return (data[0] & 0x80) != 0 ? $"{length + 1} byte" : $"{length} bit";
            }
            set => base.Value = value;
        }
    }

    /// <summary>
    /// The process data input length of the direct parameter page (subindex 6); bit 6 tells that
    /// the device supports SIO mode.
    /// </summary>
    [Serializable]
    public sealed class ProcessDataInElement_t : ProcessDataElement_t
    {
        public override string Value
        {
            get
            {
                var data = ParameterBase?.GetRawData();
                return data != null && data.Length == 1 && (data[0] & 0x40) != 0 ? base.Value + ", SIO" : base.Value;
            }
            set => base.Value = value;
        }
    }

    /// <summary>
    /// An entry of the detailed device status (index 0x25): an event qualifier and event code,
    /// shown as the code, the event's name from the description and its type; empty when the
    /// entry holds no event.
    /// </summary>
    [Serializable]
    public sealed class DetailedDeviceStatusElement_t : ParameterElement_t
    {
        private static readonly string[] EventTypes = { "Reserved", "Notification", "Warning", "Error" };

        public override string Value
        {
            get
            {
                var data = ParameterBase?.GetRawData();
                if (data == null || data.Length != 3 || data.All(octet => octet == 0)) return string.Empty;
                var code = (ushort)(data[1] << 8 | data[2]);
                var name = ParameterBase.Iodd?.GetEvent(code)?.Name?.Value;
                var type = EventTypes[(data[0] >> 4) & 0x03];
                return name == null ? $"0x{code:X4} ({type})" : $"0x{code:X4} {name} ({type})";
            }
            set => base.Value = value;
        }
    }
}

using System;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.IOLink.IODD.Models;

namespace SolvoTra.ControlTool.Shared.ViewModels
{
    /// <summary>
    /// A record or array variable, read and written as a whole; its items are its Childs.
    /// </summary>
    [Serializable]
    public sealed class ComplexElement_t : ElementBase_t
    {
        private bool _isSelected;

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

        /// <summary>
        /// The record's value and those of its items are shown again.
        /// </summary>
        public override void UpdateValue()
        {
            base.UpdateValue();
            foreach (var child in Childs) child.UpdateValue();
        }
    }

    /// <summary>
    /// A button of a menu: writing its value to its variable, e.g. a system command.
    /// </summary>
    [Serializable]
    public sealed class ButtonElement_t : ElementBase_t
    {
        public ButtonModel_t ButtonModel { get; set; }

        public override string Name => ButtonModel?.GetName() ?? string.Empty;

        public override bool IsReadable => false;

        public override bool IsWriteable => ButtonModel != null;

        /// <summary>
        /// The message the description gives to show once the button's action is done.
        /// </summary>
        public string ActionCompleteMessage => ButtonModel?.Button.ActionStartedMessage?.Value;

        public bool HasActionCompleteMessage => !string.IsNullOrEmpty(ActionCompleteMessage);

        public override ushort GetIndex() => ButtonModel?.Index ?? 0;

        public override byte GetSubindex() => ButtonModel?.Subindex ?? 0;

        public override byte[] GetData() => ButtonModel?.GetRawData();
    }

    /// <summary>
    /// A single value offered for a parameter, shown by its text.
    /// </summary>
    public sealed class SingleValueViewModel_t : ViewModelBase_t
    {
        private readonly SingleValueModel_t _singleValue;

        public SingleValueViewModel_t(SingleValueModel_t singleValue)
        {
            _singleValue = singleValue ?? throw new ArgumentNullException(nameof(singleValue));
        }

        public override string ToString() => _singleValue.ToString();
    }

    /// <summary>
    /// A value range offered for a parameter, shown by its bounds.
    /// </summary>
    public sealed class ValueRangeViewModel_t : ViewModelBase_t
    {
        private readonly ValueRangeModel_t _valueRange;

        public ValueRangeViewModel_t(ValueRangeModel_t valueRange)
        {
            _valueRange = valueRange ?? throw new ArgumentNullException(nameof(valueRange));
        }

        public override string ToString() => _valueRange.ToString();
    }

    /// <summary>
    /// An event of a port as its log shows it: the event and its name and description from the
    /// standard master events or the device description, empty when neither knows the code.
    /// </summary>
    [Serializable]
    public sealed class EventModel_t
    {
        public EventModel_t(Event_t eventObject, string name = null, string description = null)
        {
            EventObject = eventObject ?? throw new ArgumentNullException(nameof(eventObject));
            Name = name ?? string.Empty;
            Description = description ?? string.Empty;
        }

        public Event_t EventObject { get; }

        public string Name { get; }

        public string Description { get; }
    }
}

using System;
using System.Collections.ObjectModel;
using SolvoTra.IOLink.IODD.Models;

namespace SolvoTra.ControlTool.Shared.ViewModels
{
    /// <summary>
    /// Whether the value an element shows is the one the program holds from the device (Read)
    /// or one the user entered and that is still to be written (Write).
    /// </summary>
    public enum ValueState
    {
        Read,
        Write
    }

    /// <summary>
    /// One row of the parameter and process data views: a parameter of the device description
    /// (ParameterBase), a record or array of them (Childs), or a button. Its value lives in the
    /// description's variable; UpdateValue tells the view to show it again.
    /// </summary>
    [Serializable]
    public abstract class ElementBase_t : ViewModelBase_t
    {
        private string _errorMessage;

        /// <summary>
        /// Null for elements that are no parameter of the description (buttons, raw data).
        /// </summary>
        public AbstractParameterBase_t ParameterBase { get; set; }

        public ObservableCollection<ElementBase_t> Childs { get; } = new ObservableCollection<ElementBase_t>();

        public virtual string Name => ParameterBase?.GetName() ?? string.Empty;

        /// <summary>
        /// The value as text, empty while it is unknown. Only parameters take a value from a
        /// text; any other element refuses it with a message.
        /// </summary>
        public virtual string Value
        {
            get => ParameterBase?.GetFormattedValue() ?? string.Empty;
            set => SetErrorMessage($"{Name} cannot be set from a text.");
        }

        public virtual bool IsReadable => ParameterBase?.CanRead() ?? false;

        public virtual bool IsWriteable => ParameterBase?.CanWrite() ?? false;

        /// <summary>
        /// Why the last request or entry for this element failed; null when it did not.
        /// </summary>
        public string ErrorMessage => _errorMessage;

        public virtual ushort GetIndex() => ParameterBase?.Index ?? 0;

        public virtual byte GetSubindex() => ParameterBase?.Subindex ?? 0;

        /// <summary>
        /// The octets a write of this element sends, null while its value is unknown.
        /// </summary>
        public virtual byte[] GetData() => ParameterBase?.GetRawData();

        public virtual void SetErrorMessage(string errorMessage)
        {
            _errorMessage = errorMessage;
            OnPropertyChanged(nameof(ErrorMessage));
        }

        public virtual void UpdateValue()
        {
            OnPropertyChanged(nameof(Value));
        }
    }
}

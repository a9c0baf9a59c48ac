/*
 * Holds the progress state of a block parametrization for binding. Each property raises a change
 * notification only when its value really changes. Reset returns all four to their idle values, so
 * the next run starts from zero.
 */
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    /// <summary>
    /// Progress of a block parametrization (ParametrizationStatusUserControl): the number of
    /// parameters, how many are done, the percentage text and whether abort can be pressed.
    /// </summary>
    public class ParametrizationStatusUserControlViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// The total for the run; ActualValue counts up toward it, for example 5 of 20 parameters
        /// done.
        /// </summary>
        private int _parameterCount;
        private int _actualValue;
        /// <summary>
        /// Starts empty rather than null, so a bound text shows nothing before the first update.
        /// </summary>
        private string _statusText = string.Empty;
        private bool _abortEnabled;

        public int ParameterCount
        {
            get => _parameterCount;
            set
            {
                if (_parameterCount == value) return;
                _parameterCount = value;
                OnPropertyChanged(nameof(ParameterCount));
            }
        }

        public int ActualValue
        {
            get => _actualValue;
            set
            {
                if (_actualValue == value) return;
                _actualValue = value;
                OnPropertyChanged(nameof(ActualValue));
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                // The string == compares content, so setting the same text again raises nothing.
                if (_statusText == value) return;
                _statusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }

        public bool AbortEnabled
        {
            get => _abortEnabled;
            set
            {
                if (_abortEnabled == value) return;
                _abortEnabled = value;
                OnPropertyChanged(nameof(AbortEnabled));
            }
        }

        /// <summary>
        /// Back to no parametrization running.
        /// </summary>
        public override void Reset()
        {
            // Each assignment goes through its setter, so only the values that differ from idle
            // notify.
            ParameterCount = 0;
            ActualValue = 0;
            StatusText = string.Empty;
            AbortEnabled = false;
        }
    }
}

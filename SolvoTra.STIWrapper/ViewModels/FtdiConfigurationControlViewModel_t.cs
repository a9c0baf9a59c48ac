/*
 * Holds the list of FTDI interfaces and the selected port text for the FTDI settings page, plus a
 * flag that enables its controls.
 */
using System;
using System.Collections.Generic;

namespace SolvoTra.STIWrapper.ViewModels
{
    /// <summary>
    /// View Model Layer for FtdiConfigurationControl class.
    /// </summary>
    public sealed class FtdiConfigurationControlViewModel_t : ViewModelBase_t
    {
        private bool _uiEnabled = true;
        private string _ftdiPort = string.Empty;

        /// <summary>
        /// This is a plain List, so adding items does not notify the view. The owning control
        /// reassigns the combo box ItemsSource after each refresh.
        /// </summary>
        public List<FtdiInterfaceViewModel_t> FtdiPorts = new List<FtdiInterfaceViewModel_t>();

        public bool UIEnabled
        {
            get
            {
                return _uiEnabled;
            }
            set
            {
                if (_uiEnabled != value)
                {
                    _uiEnabled = value;
                    OnPropertyChanged("UIEnabled");
                }
            }
        }

        public string FtdiPort
        {
            get
            {
                return _ftdiPort;
            }
            set
            {
                // A null or empty value is ignored, so the last selection persists. The change
                // event still fires so the view re-reads the kept value.
                if (!String.IsNullOrEmpty(value))
                {
                    _ftdiPort = value;
                }

                OnPropertyChanged("FtdiPort");
            }
        }
    }
}

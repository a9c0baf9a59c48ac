/*
 * A view model for one IO-Link master port: it holds process data, digital I/O states, port type,
 * event lists and plugin collections, and raises a change notification only when a value really
 * differs. When process input bytes arrive and a selected IODD model expects that same input
 * length, the bytes go into the model and every input element refreshes. A connection-state change
 * is passed to every regular and standard plugin. UpdateEventLog fetches events off the UI thread,
 * then names each one on the dispatcher from the standard master catalogue first, then the IODD,
 * and otherwise stores it bare.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IOLink.IODD.Types;
using SolvoTra.IOLink;
using SolvoTra.IO_Link_Control_Tool.Masters;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    public class PortBase_t : ViewModelBase_t
    {
        private byte[] _processDataInput;
        private byte[] _processDataOutput;
        private bool _digitalInputState;
        private bool _digitalOutputState;
        private bool _uiEnabled = true;

        /// <summary>
        /// Null until a port type is assigned, which the nullable type allows.
        /// </summary>
        private PortType? _portType;
        public virtual string DeviceName { get; set; }
        public virtual DeviceVariant_t DeviceVariant { get; set; }
        /// <summary>
        /// IoddModel is read through this, so a null IoddInfo or a null SelectedIodd means no model
        /// is selected.
        /// </summary>
        public virtual IoddChangedEventArgs IoddInfo { get; set; }

        private byte _processDataInputLength;
        public byte ProcessDataInputLength
        {
            get => this._processDataInputLength;
            set
            {
                if (this._processDataInputLength == value) return;
                this._processDataInputLength = value;
                this.OnPropertyChanged(nameof(ProcessDataInputLength));
            }
        }

        private byte _processDataOutputLength;
        public byte ProcessDataOutputLength
        {
            get => _processDataOutputLength;
            set
            {
                if (this._processDataOutputLength == value) return;
                this._processDataOutputLength = value;
                this.OnPropertyChanged(nameof(ProcessDataOutputLength));
            }
        }

        public byte[] ProcessDataOutput
        {
            get => this._processDataOutput;
            set
            {
                // Arrays are compared by reference, so a new array with equal contents still
                // raises PropertyChanged, while bytes changed inside the same array raise nothing.
                if (this._processDataOutput == value) return;
                this._processDataOutput = value;
                this.OnPropertyChanged(nameof(ProcessDataOutput));
            }
        }
        public bool DigitalInputState
        {
            get => this._digitalInputState;
            set
            {
                if (this._digitalInputState == value) return;
                this._digitalInputState = value;
                this.OnPropertyChanged(nameof(DigitalInputState));
            }
        }
        public bool DigitalOutputState
        {
            get => this._digitalOutputState;
            set
            {
                if (this._digitalOutputState == value) return;
                this._digitalOutputState = value;
                this.OnPropertyChanged(nameof(DigitalOutputState));
            }
        }
        public byte[] ProcessDataInput
        {
            get => this._processDataInput;
            set
            {
                // This is also a reference check, so writing changed bytes back into the same
                // array instance is ignored entirely.
                if (this._processDataInput != value)
                {
                    this._processDataInput = value;

                    if (this.IoddModelSelected)
                    {
                        // A mismatched or null array is still stored and still notified, but it
                        // skips the model; for example, if the IODD declares 4 and a 3-byte array
                        // arrives, the model and elements keep their previous values.
                        if (this._processDataInput != null && this._processDataInput.Length == this.IoddModel.DeviceBasicInfo.ProcessDataInLength)
                        {
                            this.IoddModel.SetProcessDataInData(this._processDataInput);
                            // Elements are refreshed only after the model has received the new
                            // bytes.
                            this.ProcessDataInElements.ForAll(element => element.UpdateValue());
                        }
                    }

                    // Raised after the model update, so listeners on ProcessDataInput see a model
                    // that already holds the same data.
                    this.OnPropertyChanged(nameof(ProcessDataInput));
                }
            }
        }
        /// <summary>
        /// Computed on each read from IoddInfo.SelectedIodd; nothing here raises a notification
        /// when it changes.
        /// </summary>
        public bool IoddModelSelected => this.IoddModel != null;
        public IOLinkDeviceDescriptionBase_t IoddModel => this.IoddInfo?.SelectedIodd;
        public virtual bool IsOperating { get; }

        public PortType? PortType
        {
            get
            {
                return this._portType;
            }
            set
            {
                if (this._portType == value) return;
                this._portType = value;
                this.OnPropertyChanged(nameof(PortType));
            }
        }


        public bool UIEnabled
        {
            get => this._uiEnabled;
            set
            {
                if (this._uiEnabled == value) return;
                this._uiEnabled = value;
                this.OnPropertyChanged(nameof(UIEnabled));
            }
        }
        
        public string Name { get; set; }
        public byte PortNumber { get; protected set; }
        /// <summary>
        /// Counts PendingEvents, not Events, and is re-evaluated on every read.
        /// </summary>
        public bool HasEvent => this.PendingEvents.Count > 0;
        public ObservableCollection<EventModel_t> Events { get; private set; } = new ObservableCollection<EventModel_t>();
        public ObservableCollection<EventModel_t> PendingEvents { get; private set; } = new ObservableCollection<EventModel_t>();
        public ObservableCollection<PortPluginViewModel_t> Plugins { get; } =
            new ObservableCollection<PortPluginViewModel_t>();

        public ObservableCollection<PortPluginViewModel_t> StandardPlugins { get; } =
            new ObservableCollection<PortPluginViewModel_t>();

        public IsduHandler_t IsduHandler { get; protected set; }
        public BlobHandler_t BlobHandler { get; protected set; }
        public PortHandler_t ServiceHandler { get; protected set; }
        /// <summary>
        /// Set once by the constructor; UpdateEventLog reaches the communication interface through
        /// it.
        /// </summary>
        private readonly MasterConnectionBase_t _masterConnection;
        public MasterConnectionBase_t MasterConnection => this._masterConnection;

        public ObservableCollection<ProcessDataStructure_t> ProcessDataStructures { get; private set; } = new ObservableCollection<ProcessDataStructure_t>();
        public ObservableCollection<ElementBase_t> ProcessDataInElements { get; private set; } = new ObservableCollection<ElementBase_t>();
        public ObservableCollection<ElementBase_t> ProcessDataOutElements { get; private set; } = new ObservableCollection<ElementBase_t>();

        /// <summary>
        /// Both values are stored as given; the port number later picks the port whose events
        /// GetEvents fetches.
        /// </summary>
        public PortBase_t(byte portNumber, MasterConnectionBase_t masterConnection)
        {
            this.PortNumber = portNumber;
            this._masterConnection = masterConnection;
        }



        /// <summary>
        /// This event occurs when the input IODD model is changed.
        /// </summary>
        public event OnIoddChanged IoddChanged;

        /// <summary>
        /// The delegate when the input IODD model is changed.
        /// </summary>
        public delegate void OnIoddChanged();

        /// <summary>
        /// This method raises the IODDChanged event.
        /// </summary>
        protected virtual void NotifyIoddChanged()
        {
            // The null-conditional call makes raising the event with no subscribers do nothing.
            this.IoddChanged?.Invoke();
        }

        public virtual void SetConnectionState(bool isConnected)
        {
            // If a plugin in Plugins throws, StandardPlugins is not updated in this call; any
            // exception is logged with its full trace and also shown to the user in a message box.
            try
            {
                this.Plugins.ForAll(plugin => plugin.PluginInstance.IsConnected = isConnected);
                this.StandardPlugins.ForAll(plugin => plugin.PluginInstance.IsConnected = isConnected);
            }
            catch (Exception e)
            {
                MessageLogger.Instance.LogError($"SetConnectionState Sets the state of the connection, the error trace is: {e}.");
                MessageBox.Show("SetConnectionState Sets the state of the connection, the error message is: " + e.Message + ".","Error");
            }
        }

        /// <summary>
        /// An empty hook, so it does nothing unless a derived port overrides it.
        /// </summary>
        public virtual void ResetStatus()
        {
        }

        /// <summary>
        /// Being async void, callers cannot await it; control returns to them at the first await,
        /// before any events are added.
        /// </summary>
        public async void UpdateEventLog()
        {
            var returnedEvents = new System.Collections.Generic.List<SolvoTra.ControlTool.SDK.Types.Event_t>();
            var result = new ControlTool.SDK.Types.Result_t(ControlTool.SDK.Enumerations.ServiceResult.UnknownError, null);

            // The blocking query runs on the thread pool and fills returnedEvents through its out
            // parameter, so the UI thread stays free during the call.
            result = await Task.Run(() => this.MasterConnection.CommunicationInterface.GetEvents(this.PortNumber, out returnedEvents));

            // Only a result equal to SuccessResult adds events; any other result leaves Events
            // unchanged and shows its error message instead.
            if (result == ControlTool.SDK.Types.Result_t.SuccessResult)
            {
                // Events is an ObservableCollection that the UI may be bound to, so additions are
                // marshalled to the dispatcher thread, and awaiting the operation makes the method
                // finish only after they are added.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var newEvent in returnedEvents)
                    {
                        // The lookup order sets priority: a code found both in the standard master
                        // catalogue and in the IODD takes its name and description from the
                        // catalogue.
                        if (StandardMasterEventCollection_t.Instance.TryGetStandardMasterEvent(newEvent.Code,
                            out Event_t stdEvent))
                        {
                            this.Events.Add(new EventModel_t(newEvent, stdEvent?.Name?.Value, stdEvent?.Description?.Value));
                            continue;
                        }

                        // IoddModel is read again for each event, so a model selected while events
                        // are being added affects the events after it.
                        if (this.IoddModel != null)
                        {
                            var ioddEvent = this.IoddModel.GetEvent(newEvent.Code);

                            if (ioddEvent != null)
                            {
                                this.Events.Add(new EventModel_t(newEvent, ioddEvent?.Name?.Value, ioddEvent?.Description?.Value));
                                continue;
                            }
                        }

                        // An event matched by neither source is stored with only its raw data.
                        this.Events.Add(new EventModel_t(newEvent));
                    }
                }));
            }
            else
            {
                MessageBox.Show("Can't query the events, the error message: " + result.ErrorMessage + ".");
            }

        }
    }
}

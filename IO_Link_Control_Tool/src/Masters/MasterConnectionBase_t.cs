using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.User_Controls;

namespace SolvoTra.IO_Link_Control_Tool.Masters
{
    /// <summary>
    /// One master in the tree: its communication interface, its ports (numbered from 1, as the
    /// communication modules number them) and their tabs, online or offline. While online a
    /// cycle at CycleTime brings each port its status, process data input and events.
    /// The plugins a master is offered (UpdatePlugins) are the plugin management's part of this
    /// class, in its own file.
    /// </summary>
    public abstract partial class MasterConnectionBase_t : ViewModelBase_t
    {
        private string _name;
        private bool _active;
        private ConnectionState _connectionState = ConnectionState.Offline;
        private MasterIdentification_t _masterInfo;
        private ObservableCollection<TabItem> _tabItemPortList;

        // The UI thread's context, where the ports' bound collections change.
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        private readonly object _onlineLock = new object();
        private CancellationTokenSource _cycleStop;
        private Thread _cycleThread;
        private bool[] _eventsArrived;

        protected MasterConnectionBase_t(string communicationModuleName, ushort numberOfPorts, IUnifiedCommunication communicationInterface)
        {
            CommunicationModuleName = communicationModuleName;
            NumberOfPorts = numberOfPorts;
            CommunicationInterface = communicationInterface ?? throw new ArgumentNullException(nameof(communicationInterface));
            _name = communicationModuleName;

            foreach (Service service in Enum.GetValues(typeof(Service))) Services[service] = false;

            // The ports are there from the start, so that an offline master shows them too.
            _eventsArrived = new bool[numberOfPorts];
            for (var portNumber = 1; portNumber <= numberOfPorts; portNumber++) Ports.Add(CreatePort((byte)portNumber));

            CommunicationInterface.EventOccurred += CommunicationInterface_EventOccurred;
            CommunicationInterface.CommunicationLost += CommunicationInterface_CommunicationLost;
            CommunicationInterface.LogMessage += CommunicationInterface_LogMessage;
        }

        #region Properties

        /// <summary>
        /// The name in the master tree; an empty name keeps the one it has (at first the module's).
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                if (string.IsNullOrEmpty(value) || _name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// The name of the communication module the master is reached through.
        /// </summary>
        public string CommunicationModuleName { get; }

        public ushort NumberOfPorts { get; }

        /// <summary>
        /// The period of the cycle in milliseconds.
        /// </summary>
        public ushort CycleTime { get; set; } = 50;

        public MasterIdentification_t MasterInfo
        {
            get => _masterInfo;
            set
            {
                _masterInfo = value;
                OnPropertyChanged(nameof(MasterInfo));
            }
        }

        public bool Active
        {
            get => _active;
            set
            {
                if (_active == value) return;
                _active = value;
                OnPropertyChanged(nameof(Active));
            }
        }

        public ConnectionState ConnectionState
        {
            get => _connectionState;
            private set
            {
                if (_connectionState == value) return;
                _connectionState = value;
                OnPropertyChanged(nameof(ConnectionState));
            }
        }

        public IUnifiedCommunication CommunicationInterface { get; }

        public ObservableCollection<PortBase_t> Ports { get; } = new ObservableCollection<PortBase_t>();

        /// <summary>
        /// One tab per port, holding its MasterPortUserControl. Made when first asked for, on the
        /// UI thread.
        /// </summary>
        public ObservableCollection<TabItem> TabItemPortList => _tabItemPortList ??= CreateTabItems();

        /// <summary>
        /// The services of the communication module; all false until the master went online.
        /// </summary>
        public Dictionary<Service, bool> Services { get; } = new Dictionary<Service, bool>();

        public bool GetEventsEnabled => Services[Service.GetPortMasterEvent];

        public bool SetPowerModeEnabled => Services[Service.SetPortPowerMode];

        public bool GetPowerStateEnabled => Services[Service.GetPortPowerState];

        public bool SetProcessDataOutputEnabled => Services[Service.SetProcessDataOutput];

        #endregion

        #region Online and offline

        public Result_t GoOnline() => GoOnline(out _);

        /// <summary>
        /// Connects (unless the interface is connected already), reads the master's identification
        /// and services and the ports' configuration, and starts the cycle. A master that reports
        /// another number of ports than this one has is not taken online.
        /// </summary>
        public Result_t GoOnline(out bool wrongNumberOfPorts)
        {
            wrongNumberOfPorts = false;
            lock (_onlineLock)
            {
                if (ConnectionState == ConnectionState.Online) return Result_t.SuccessResult;

                var identification = CommunicationInterface.GetMasterIdentification();
                if (!CommunicationInterface.IsConnected || identification == null)
                {
                    var result = CommunicationInterface.Connect(out identification);
                    if (result != Result_t.SuccessResult) return result;
                }

                if (identification == null)
                {
                    CommunicationInterface.Disconnect();
                    return new Result_t(ServiceResult.OtherError, "The master identification was not provided.");
                }

                MasterInfo = identification;
                if (identification.NumberOfPorts != NumberOfPorts)
                {
                    wrongNumberOfPorts = true;
                    CommunicationInterface.Disconnect();
                    return new Result_t(ServiceResult.InvalidArgument, $"The master has {identification.NumberOfPorts} ports, {NumberOfPorts} are configured.");
                }

                UpdateServices();
                foreach (var port in Ports) ReadPortConfiguration(port);

                ConnectionState = ConnectionState.Online;
                Post(() => { foreach (var port in Ports) SetConnectionState(port, true); });
                StartCycle();
                return Result_t.SuccessResult;
            }
        }

        /// <summary>
        /// Stops the cycle and disconnects.
        /// </summary>
        public Result_t GoOffline()
        {
            lock (_onlineLock)
            {
                StopCycle();
                var result = CommunicationInterface.IsConnected ? CommunicationInterface.Disconnect() : Result_t.SuccessResult;
                SetOffline();
                return result;
            }
        }

        private void SetOffline()
        {
            ConnectionState = ConnectionState.Offline;
            Post(() =>
            {
                foreach (var port in Ports)
                {
                    SetConnectionState(port, false);
                    port.ResetStatus();
                }
            });
        }

        /// <summary>
        /// A port passes the connection state on to its plugins; without plugins it has nothing to do.
        /// </summary>
        private static void SetConnectionState(PortBase_t port, bool isConnected)
        {
            if (port.Plugins.Count > 0 || port.StandardPlugins.Count > 0) port.SetConnectionState(isConnected);
        }

        private void UpdateServices()
        {
            if (CommunicationInterface.GetSupportedServices(out var supportedServices) != Result_t.SuccessResult) supportedServices = new List<Service>();
            foreach (var service in Services.Keys.ToList()) Services[service] = supportedServices?.Contains(service) == true;

            OnPropertyChanged(nameof(Services));
            OnPropertyChanged(nameof(GetEventsEnabled));
            OnPropertyChanged(nameof(SetPowerModeEnabled));
            OnPropertyChanged(nameof(GetPowerStateEnabled));
            OnPropertyChanged(nameof(SetProcessDataOutputEnabled));
        }

        #endregion

        #region Cycle

        private void StartCycle()
        {
            _cycleStop = new CancellationTokenSource();
            var stop = _cycleStop.Token;
            _cycleThread = new Thread(() => RunCycle(stop)) { IsBackground = true, Name = $"Master cycle: {Name}" };
            _cycleThread.Start();
        }

        private void StopCycle()
        {
            _cycleStop?.Cancel();
            // The cycle itself may end the connection (communication lost): it is not waited for
            // then.
            if (_cycleThread != null && _cycleThread != Thread.CurrentThread) _cycleThread.Join();
            _cycleThread = null;
        }

        private void RunCycle(CancellationToken stop)
        {
            while (!stop.WaitHandle.WaitOne(Math.Max((int)CycleTime, 1)))
            {
                foreach (var port in Ports.ToArray())
                {
                    if (stop.IsCancellationRequested) return;
                    try
                    {
                        UpdatePort(port);
                    }
                    catch (Exception ex)
                    {
                        MessageLogger.Instance.LogError($"The cycle of the master {Name} failed on port {port.PortNumber}, the error trace is: {ex}.");
                    }
                }
            }
        }

        /// <summary>
        /// One cycle of a port: its process data input, and the events the module reported for it.
        /// </summary>
        protected virtual void UpdatePort(PortBase_t port)
        {
            // A module may fail the call on the output and still give the input it read.
            if (Services[Service.GetProcessData]
                && (CommunicationInterface.GetProcessData(port.PortNumber, out var input, out _) == Result_t.SuccessResult || input != null))
            {
                var data = input?.Data;
                var current = port.ProcessDataInput;
                if (data == null ? current != null : current == null || !data.SequenceEqual(current))
                    Post(() => port.ProcessDataInput = data);
            }

            if (GetEventsEnabled && TakeEventsArrived(port.PortNumber)) Post(port.UpdateEventLog);
        }

        private bool TakeEventsArrived(byte portNumber)
        {
            lock (_eventsArrived)
            {
                var arrived = _eventsArrived[portNumber - 1];
                _eventsArrived[portNumber - 1] = false;
                return arrived;
            }
        }

        private void CommunicationInterface_EventOccurred(ushort port, Event_t eventItem)
        {
            if (port < 1 || port > NumberOfPorts) return;
            lock (_eventsArrived) _eventsArrived[port - 1] = true;
        }

        private void CommunicationInterface_CommunicationLost()
        {
            MessageLogger.Instance.LogError($"The communication with the master {Name} is lost.");
            _cycleStop?.Cancel();
            SetOffline();
        }

        private void CommunicationInterface_LogMessage(LogItem_t logItem)
        {
            MessageLogger.Instance.LogError($"{Name}: {logItem?.Message}");
        }

        /// <summary>
        /// Runs an action on the UI thread when there is one, else at once.
        /// </summary>
        protected void Post(Action action)
        {
            if (_uiContext == null || _uiContext == SynchronizationContext.Current) action();
            else _uiContext.Post(_ => action(), null);
        }

        #endregion

        #region Ports

        /// <summary>
        /// The port of the given number, as this kind of master has them.
        /// </summary>
        protected abstract PortBase_t CreatePort(byte portNumber);

        /// <summary>
        /// Reads what the master holds for the port when it goes online.
        /// </summary>
        protected virtual void ReadPortConfiguration(PortBase_t port)
        {
        }

        private ObservableCollection<TabItem> CreateTabItems()
        {
            var tabItems = new ObservableCollection<TabItem>();
            foreach (var port in Ports)
            {
                var portControl = new MasterPortUserControl { PortNumber = port.PortNumber, MasterName = Name };
                portControl.PortViewModel = port;
                tabItems.Add(new TabItem { Header = port.Name, Content = portControl });
            }

            return tabItems;
        }

        #endregion
    }
}

/*
 * Shows one port's event log and reports how serious its entries are. The Refresh button calls
 * RefreshEvents. If the master connection has GetEvents enabled, it asks the port to update its
 * log and then raises EventCollectionRefreshed with the most severe event type found. The Clear
 * button empties the port's Events collection locally. All of this runs on the UI thread, with
 * UIEnabled off while a refresh is in progress.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ControlTool.SDK.Enumerations;

    /// <summary>
    /// Interaction logic for EventLogUserControl.xaml
    /// </summary>
    public partial class EventLogUserControl : UserControl
    {
        /// <summary>
        /// Handlers receive Error, Warning or Notification, as computed by GetEventSeriousness.
        /// </summary>
        public delegate void OnEventsRefreshed(EventType eventType);
        public event OnEventsRefreshed EventCollectionRefreshed;

        private SolvoTra.IO_Link_Control_Tool.Classes.PortBase_t _portViewModel;
        public SolvoTra.IO_Link_Control_Tool.Classes.PortBase_t Port
        {
            get { return _portViewModel; }
            set
            {
                _portViewModel = value;
                DataContext = _portViewModel;
            }
        }

        public EventLogUserControl()
        {
            InitializeComponent();
            // _portViewModel is still null at this point, so the DataContext stays null until Port
            // is assigned.
            DataContext = _portViewModel;
        }

        /// <summary>
        /// Error wins and stops the scan at once; Warning is remembered unless an Error follows; an
        /// empty log returns Notification. For the types Notification, Warning, Error, Warning, the
        /// result becomes Warning at the second item and Error at the third, then the loop breaks.
        /// </summary>
        private EventType GetEventSeriousness()
        {
            EventType seriousness = EventType.Notification;
            foreach (var item in Port.Events)
            {
                if (item.EventObject.Type == EventType.Warning)
                {
                    seriousness = EventType.Warning;
                }
                else if (item.EventObject.Type == EventType.Error)
                {
                    seriousness = EventType.Error;
                    break;
                }
            }

            return seriousness;
        }

        private void RefreshEvents()
        {
            try
            {
                if (this.Port != null)
                {
                    // The finally restores this flag. It tests the field for null because it also
                    // runs when Port was null.
                    _portViewModel.UIEnabled = false;
                    if (Port.MasterConnection.GetEventsEnabled)
                    {
                        Port.UpdateEventLog();

                        // Raised only after UpdateEventLog returns without throwing. The ?. skips
                        // the call when no handler is attached.
                        EventCollectionRefreshed?.Invoke(GetEventSeriousness());
                    }
                    else
                    {
                        MessageBox.Show("The 'GetEvents' service is not supported by the current communication interface.", "Warning");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the output controls, this shows the exception to the user; ToString
                // includes the exception type, its message and the stack trace.
                MessageBox.Show(String.Format("An exception occurred while querying the event log. Error message: {0}", ex.ToString()), "Error");
            }
            finally
            {
                if (_portViewModel != null)
                {
                    _portViewModel.UIEnabled = true;
                }
            }
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshEvents();
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            Port.Events.Clear();
        }
    }
}

/*
 * Shows the given supported events in a list view and closes when the close button is clicked.
 */
using System.Collections.Generic;
using System.Windows;
using SolvoTra.IOLink.IODD;
using SolvoTra.IOLink.IODD.Types;

namespace SolvoTra.IO_Link_Control_Tool.Views
{
    /// <summary>
    /// Interaction logic for SupportedEventsWindow.xaml
    /// </summary>
    public partial class SupportedEventsWindow : Window
    {
        private List<Event_t> _supportedEvents = new List<Event_t>();
        public SupportedEventsWindow(List<Event_t> supportedEvents)
        {
            // Null becomes an empty list. The source is assigned after InitializeComponent, which
            // creates the list view.
            _supportedEvents = supportedEvents ?? new List<Event_t>();
            InitializeComponent();
            ListViewSupportedEvents.ItemsSource = _supportedEvents;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

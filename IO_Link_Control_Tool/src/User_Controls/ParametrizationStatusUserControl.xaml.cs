/*
 * Shows parametrization progress as a percentage and lets the user stop it. A view model set as
 * the data context drives the display. Callers should call Setup with the total parameter count
 * before any Update. The abort button raises AbortRequested.
 */
using System.Windows;
using System.Windows.Controls;
using SolvoTra.IO_Link_Control_Tool.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    public partial class ParametrizationStatusUserControl : UserControl
    {
        public delegate void OnAbortRequested();
        public event OnAbortRequested AbortRequested;

        public ParametrizationStatusUserControlViewModel_t ViewModel { get; set; } = new ParametrizationStatusUserControlViewModel_t();

        public ParametrizationStatusUserControl()
        {
            InitializeComponent();

            DataContext = ViewModel;
        }

        public void Update(int value)
        {
            ViewModel.ActualValue = value;
            // The percentage is the share of ParameterCount, to two decimals. For example, 3 of 12
            // gives "25.00 %".
            ViewModel.StatusText = string.Format("{0} %", (value++ / (float)ViewModel.ParameterCount * 100).ToString("0.00"));
        }

        public void Setup(int parameterCount)
        {
            ViewModel.AbortEnabled = true;
            ViewModel.ParameterCount = parameterCount;
            ViewModel.ActualValue = 0;
        }

        private void ButtonAbort_Click(object sender, RoutedEventArgs e)
        {
            // Abort is disabled before the event is raised, so repeated clicks cannot raise it
            // again until Setup re-enables it.
            ViewModel.AbortEnabled = false;
            AbortRequested?.Invoke();
        }
    }
}

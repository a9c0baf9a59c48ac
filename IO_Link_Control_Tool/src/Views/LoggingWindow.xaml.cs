/*
 * Shows the messages held by MessageLogger.Instance in a data grid and lets the user export them
 * to a text file or clear them. The grid is bound straight to the logger's collection when the
 * window loads. The export button is enabled only when messages exist, checked when the window
 * opens and again after clearing.
 */
namespace SolvoTra.IO_Link_Control_Tool.Views
{
    using IO_Link_Control_Tool.Classes;
    using IO_Link_Control_Tool.Resources;
    using System;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Interaction logic for LoggingWindow.xaml
    /// </summary>
    public partial class LoggingWindow : Window
    {
        public LoggingWindow()
        {
            InitializeComponent();

                // Checked once here; messages logged while the window is open do not change the
                // button state.
                ButtonExportLog.IsEnabled = (MessageLogger.Instance.Messages.Count > 0);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridMessages.ItemsSource = MessageLogger.Instance.Messages;
        }

        private void ButtonExportLog_Click(object sender, RoutedEventArgs e)
        {
            var saveDialog = new System.Windows.Forms.SaveFileDialog() { Filter = "Text file (*.txt)|*.txt", Title = TextResources.Selectlocation, FileName = "controltooldumplog.txt" };
            var result = saveDialog.ShowDialog();



            if (result == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    using (StreamWriter outputFile = new StreamWriter(saveDialog.FileName))
                    {
                        foreach (var message in MessageLogger.Instance.Messages)
                        {
                            // One line per message, with time, type and text separated by
                            // semicolons; the time is shown to the second.
                            var logMessage = string.Format("{0};{1};{2}", message.Time.ToString("yyyy.MM.dd HH:mm:ss"), message.Type.ToString(), message.Message);
                            outputFile.WriteLine(logMessage);
                            outputFile.Flush();
                        }
                    }
                    // Closes only after a successful write; on an exception the window stays open
                    // and shows the error.
                    this.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(TextResources.Anerroroccurredwhileexportingthelog, ex.ToString()), "Error");
                }
            }
        }

        private void ButtonClearLog_Click(object sender, RoutedEventArgs e)
        {
            MessageLogger.Instance.ClearMessages();

            // Setting ItemsSource to null and back makes the grid reread the cleared collection.
            DataGridMessages.ItemsSource = null;
            DataGridMessages.ItemsSource = MessageLogger.Instance.Messages;

            ButtonExportLog.IsEnabled = (MessageLogger.Instance.MessageCount > 0);

        }
    }
}

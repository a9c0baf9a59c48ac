using System.Collections.ObjectModel;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Interfaces;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// The app's log: what LoggingWindow shows and exports, and the ILogger the plugins get.
    /// Messages come from worker threads too; every change locks the collection, which
    /// MainWindow hands to WPF as the lock of its binding.
    /// </summary>
    public sealed class MessageLogger : ILogger
    {
        private static readonly MessageLogger _instance = new MessageLogger();

        private MessageLogger()
        {
        }

        public static MessageLogger Instance => _instance;

        public ObservableCollection<Message_t> Messages { get; } = new ObservableCollection<Message_t>();

        public int MessageCount
        {
            get { lock (Messages) return Messages.Count; }
        }

        public void LogError(string message)
        {
            lock (Messages) Messages.Add(new Message_t(LogType.Error, message));
        }

        public void ClearMessages()
        {
            lock (Messages) Messages.Clear();
        }
    }
}

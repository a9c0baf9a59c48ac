using System;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// MThis class defines a message to be displayed in the log window.
    /// </summary>
    [Serializable]
    public class Message_t
    {
        /// <summary>
        /// Gets the time stamp of the log entry.
        /// </summary>
        public DateTime Time
        {
            get;
        }

        /// <summary>
        /// Gets the type of the log entry.
        /// </summary>
        public LogType Type
        {
            get;
        }

        /// <summary>
        /// Gets the message string to be logged.
        /// </summary>
        public string Message
        {
            get;
        }

        /// <summary>
        /// Creates a message with the specified parameters.
        /// </summary>
        /// <param name="type">The type of the log entry.</param>
        /// <param name="message">The message string to be logged.</param>
        public Message_t(LogType type, string message)
        {
            // The time stamp is local time taken when the message is constructed, not when it is
            // displayed.
            Time = DateTime.Now;
            Type = type;
            // A null message is stored as an empty string, so Message is never null for readers of
            // the log.
            Message = message ?? string.Empty;
        }
    }
}

/*
 * Holds one log line for display: a row index starting at 0 and a message defaulting to empty.
 */
namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    using System;

    using SolvoTra.ControlTool.Shared.ViewModels;

    [Serializable]
    public sealed class LogItem_t : ViewModelBase_t
    {
        public int RowIndex { get; set; } = 0;
        public string Message { get; set; } = string.Empty;
    }
}

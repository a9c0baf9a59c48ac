/*
 * Holds one fixed row of event details for display, with each text defaulting to empty instead of
 * null.
 */
namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    using System;

    [Serializable]
    public sealed class EventViewModel_t
    {
        public string Name { get; }
        public string Description { get; }
        public string Instance { get; }
        public string Source { get; }
        public string Type { get; }
        public string Mode { get; }
        public string Code { get; }
        public string Time { get; }

        /// <summary>
        /// The parameters come in a different order from the property declarations, and each null
        /// argument is stored as an empty string.
        /// </summary>
        public EventViewModel_t(string time, string code, string mode, string type, string source, string instance, string name, string description)
        {
            Code = code ?? string.Empty;
            Instance = instance ?? string.Empty;
            Mode = mode ?? string.Empty;
            Name = name ?? string.Empty;
            Source = source ?? string.Empty;
            Time = time ?? string.Empty;
            Type = type ?? string.Empty;
            Description = description ?? string.Empty;
        }
    }
}

using System;
using SolvoTra.ControlTool.SDK.Enumerations;
using Newtonsoft.Json;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Instances are serialized to JSON under the lower-case names below; renaming those names
    /// breaks previously stored descriptors.
    /// </summary>
    [Serializable]
    [JsonObject]
    internal class ModuleDescriptor_t
    {
        #region Properties

        /// <summary>
        /// The name of the module.
        /// </summary>
        [JsonProperty("name")]
        public string Name
        {
            get;
            protected set;
        }

        /// <summary>
        /// The path of the module.
        /// </summary>
        [JsonProperty("path")]
        public string Path
        {
            get;
            protected set;
        }

        /// <summary>
        /// True if Master false if device.
        /// </summary>
        [JsonProperty("isMaster")]
        public bool IsMaster
        {
            get;
            protected set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleDescriptor_t"/> class.
        /// </summary>
        /// <param name="name">The name of the module.</param>
        /// <param name="path">The path of the module.</param>
        /// <param name="isMaster">True if Master false if device.</param>
        public ModuleDescriptor_t(string name, string path, bool isMaster = false)
        {
            // Name and path are stored as given; null values are not rejected here.
            Name = name;
            Path = path;
            // IsMaster defaults to false, so callers that omit it create a device descriptor.
            IsMaster = isMaster;
        }

        #endregion
    }
}

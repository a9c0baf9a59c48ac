/*
 * Holds the fixed name, description, vendor id and version values the plugin reports to the host,
 * and exposes the vendor id and master id through IMasterPluginType.
 */
using System;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Types;

namespace SolvoTra.Plugins.MasterFrimwareUpdate.Models
{
  [Serializable]
  internal class PluginDescriptor_t: IMasterPluginType
  {
    #region Fields

    public const ushort SolvotraVendorId = 0x0286;
    public const uint SolvotraMasterId = 0x00000001;
    public static VersionInfo_t PluginVersion = new VersionInfo_t(1, 0, 0, 0);

    public const string PluginName = "FIRMWARE UPDATE";
    public const string PluginDescription = "Plugin module for Master update.";
    public const string PluginAuthor = "SolvoTra GmbH";

    #endregion

    #region Properties

    public ushort VendorId { get { return SolvotraVendorId; } }
    /// <summary>
    /// Returns null rather than SolvotraMasterId.
    /// </summary>
    public uint? MasterId { get { return null; } }

    #endregion
  }
}

/*
 * Serializable identity record of company name, vendor ID, license type, master IDs and a GUID
 * key; a new instance starts with an empty company, vendor ID 0 and the demo license.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Newtonsoft.Json;
using SolvoTra.IO_Link_Control_Tool.ConfigFile;
using SolvoTra.IO_Link_Control_Tool.PopUp;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    [Serializable]
    class Identity_t
    {
        public Identity_t()
        {
            Company = string.Empty;
            VendorId = 0x00;
            LicenseType = LicenseType.DemoUser;
        }

        public string Company { get; set; }
        public ushort VendorId { get; set; }
        public LicenseType LicenseType { get; set; }
        /// <summary>
        /// Get-only, so callers add to this list rather than replace it.
        /// </summary>
        public List<ushort> MasterIds { get; } = new List<ushort>();
        public Guid Key { get; set; }
    }

}

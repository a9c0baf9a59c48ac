/*
 * Presents one wire of a device connection for display, reading every value straight from the
 * wrapped wire. The type, function and color are turned into text through the shared
 * enum-description helper.
 */
using System;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    [Serializable]
    public sealed class WireViewModel_t : ViewModelBase_t
    {
        readonly SolvoTra.IOLink.IODD.Types.Wire_t _wire;

        public SolvoTra.IOLink.IODD.Types.Wire_t Wire
        {
            get { return _wire; }
        }

        public string Type
        {
            get
            {
                // Wire name, function and color are enums, so each text property passes through
                // Utility.GetEnumDescription instead of showing the raw enum value.
                return SolvoTra.IO_Link_Control_Tool.Classes.Utility.GetEnumDescription(_wire.WireName);
            }
        }

        public string Function
        {
            get
            {
                return SolvoTra.IO_Link_Control_Tool.Classes.Utility.GetEnumDescription(_wire.Function);
            }
        }

        public string Name
        {
            get
            {
                // A wire without a Name object shows an empty string.
                return !(_wire.Name is null) ? _wire.Name.Value : string.Empty;
            }
        }

        public SolvoTra.IOLink.IODD.Types.WireColor Color
        {
            get
            {
                // The raw color value, alongside ColorDescriptor, which gives its display text.
                return _wire.Color;
            }
        }

        public string ColorDescriptor
        {
            get
            {
                return SolvoTra.IO_Link_Control_Tool.Classes.Utility.GetEnumDescription(_wire.Color);
            }
        }

        public WireViewModel_t(SolvoTra.IOLink.IODD.Types.Wire_t wire)
        {
            // A null wire throws here, so later property reads never see a missing wire.
            this._wire = wire ?? throw new ArgumentNullException(nameof(wire));
        }
    }
}

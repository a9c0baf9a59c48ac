/*
 * Holds one device's description, flags, IDs, handle, serial number and type, and derives the
 * inherited ConnectionString from its location ID.
 */
namespace SolvoTra.SerialInterface.Classes
{
    public class FtdiInterface
        : AbstractCommunicationInterface
    {
        public string Description { get; set; }

        public uint Flags { get; set; }

        public uint Id { get; set; }

        public uint LocationId { get; set; }

        protected nint PmbHandle { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public FtdiInterface(string description, uint flags, uint id, uint locationId, nint pmbHandle, string serialNumber, string type)
            : base()
        {
            Description = description;
            Flags = flags;
            Id = id;
            LocationId = locationId;
            // Uses the decimal text of the location ID, so 4660 gives "4660"; ConnectionString is
            // set once and does not follow later changes to LocationId.
            ConnectionString = locationId.ToString();
            PmbHandle = pmbHandle;
            SerialNumber = serialNumber;
            Type = type;
        }
    }
}

/*
 * Stores the port name and copies it into ConnectionString once; later changes to PortName do not
 * update ConnectionString.
 */
namespace SolvoTra.SerialInterface.Classes
{
    public class AardvarkInterface
        : AbstractCommunicationInterface
    {
        public string PortName { get; set; }

        public AardvarkInterface(string portName)
            : base()
        {
            PortName = portName;
            ConnectionString = portName;
        }
    }
}

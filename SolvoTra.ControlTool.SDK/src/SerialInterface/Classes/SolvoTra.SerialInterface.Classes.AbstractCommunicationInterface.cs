/*
 * Common base holding ConnectionString, which AardvarkInterface and FtdiInterface set in their
 * constructors.
 */
namespace SolvoTra.SerialInterface.Classes
{
    public abstract class AbstractCommunicationInterface
    {
        public string ConnectionString { get; set; }
    }
}

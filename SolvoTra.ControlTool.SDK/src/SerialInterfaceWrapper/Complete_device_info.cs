/*
 * Plain data holder for the device values read back from the master, with a copy constructor.
 */
using System;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Holds info about the currently connected deveice read back from the master
    /// </summary>
    public class Complete_device_info
    {
        public UInt16 vendorID;
        public UInt32 deviceID;
        public byte cycleTime;
        public byte minCycleTime;
        public byte msequenceCapability;
        public byte revisionID;
        public byte processDataIn;
        public byte processDataOut;

        /// <summary>
        /// Text fields start as "-" rather than null, while numeric fields start at 0.
        /// </summary>
        public string productID = "-";
        public string serialNumber = "-";
        public string vendorName = "-";
        public string productName = "-";

        public UInt16 functionID;

        public Complete_device_info() { }

        /// <summary>
        /// Copies field by field; strings are immutable, so the copy shares nothing mutable with
        /// other. A null other throws.
        /// </summary>
        public Complete_device_info(Complete_device_info other)
        {
            vendorID = other.vendorID;
            deviceID = other.deviceID;
            cycleTime = other.cycleTime;
            minCycleTime = other.minCycleTime;
            msequenceCapability = other.msequenceCapability;
            revisionID = other.revisionID;
            processDataIn = other.processDataIn;
            processDataOut = other.processDataOut;
            productID = other.productID;
            serialNumber = other.serialNumber;
            vendorName = other.vendorName;
            productName = other.productName;
            functionID = other.functionID;
        }
    }
}

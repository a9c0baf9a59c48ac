using System;
using static SolvoTra.SerialInterfaceWrapper.IOL_enumerations;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Holds the parameter of the process data on the IO-Link connection
    /// </summary>
    public class Process_data_configuration
    {
        public E_PDSTREAMCONFIG_MODE e_pd_stream_config;
        public UInt16 pd_in_stream_length;
        public UInt16 pd_out_stream_length;
        public byte[] pd_in_length;
        public byte[] pd_out_length;
        public UInt16[] pd_in_offset;
        public UInt16[] pd_out_offset;
    }
}

/*
 * Holds the process-data stream mode, the total in and out stream lengths, and the length and
 * offset arrays, with a copy constructor.
 */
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

        public Process_data_configuration() { }

        /// <summary>
        /// The arrays are copied by reference, so changing an element through the copy also changes
        /// other's array; the scalar fields stay independent.
        /// </summary>
        public Process_data_configuration(Process_data_configuration other)
        {
            e_pd_stream_config = other.e_pd_stream_config;
            pd_in_stream_length = other.pd_in_stream_length;
            pd_out_stream_length = other.pd_out_stream_length;
            pd_in_length = other.pd_in_length;
            pd_out_length = other.pd_out_length;
            pd_in_offset = other.pd_in_offset;
            pd_out_offset = other.pd_out_offset;
        }
    }
}

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Holds the parameters for the advanced communication settings of the IO-Link master
    /// </summary>
    public class Advanced_communication_settings
    {
        /// <summary>
        /// Plain field holder. Every field starts at 0 or false, and nothing here checks the
        /// ranges.
        /// </summary>
        public ushort number_of_ports_on_the_master;

        /// <summary>
        /// Timeout to finish initialization in ms
        /// </summary>
        public ushort initialization_timeout_ms;

        /// <summary>
        /// Defines if the a short answer of the device will be accepted. 2-byte instead of 7-byte response in the read answer
        /// </summary>
        public bool b_short_isdu_answer_telegram;

        /// <summary>
        /// Defines if the communication to the master's ports are interleaved or not
        /// </summary>
        public bool b_interleaved_communication;

        /// <summary>
        /// Length of the ISDU data
        /// </summary>
        public ushort on_request_block_length;

        /// <summary>
        /// Contains the slice length for PD data processing
        /// By default the entire process memory within an IC is processed in one step. The IC allows a process to split the reading/writing of the process memory into
        /// smaller steps by using this function
        /// </summary>
        public ushort pd_slices_length;
    }
}

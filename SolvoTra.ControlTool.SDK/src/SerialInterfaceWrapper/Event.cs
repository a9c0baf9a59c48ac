using System;
using static SolvoTra.SerialInterfaceWrapper.IOL_enumerations;

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// Holds the parameters for a port/master event
    /// </summary>
    public class Event
    {
        /// <summary>
        /// Given in Table A.17 of the IO-Link standard
        /// </summary>
        public E_EVENT_INSTANCE e_instance;

        /// <summary>
        /// Given in Table A.19 of the IO-Link standard
        /// </summary>
        public E_EVENT_MODE e_mode;

        /// <summary>
        /// Given in Table A.18 of the IO-Link standard
        /// </summary>
        public E_EVENT_TYPE e_type;

        /// <summary>
        /// Given in Table A.16 of the IO-Link standard
        /// </summary>
        public E_EVENT_ORIGIN e_origin;

        /// <summary>
        /// Code of the occured generated event
        /// </summary>
        public UInt16 event_code;

        public Event() { }

        /// <summary>
        /// All fields are enums or numbers, so the copy is independent of other. A null other
        /// throws.
        /// </summary>
        public Event(Event other)
        {
            e_instance = other.e_instance;
            e_mode = other.e_mode;
            e_type = other.e_type;
            e_origin = other.e_origin;
            event_code = other.event_code;
        }
    }
}

namespace SolvoTra.SerialInterfaceWrapper
{
    /// <summary>
    /// IO-Link indices that TIW and SIW read and write.
    /// </summary>
    public static class IOL_helper_methods
    {
        public enum E_IOL_PREDEFINED_INDICES : ushort
        {
            DIRECT_PARAMETER_PAGE = 0x00
        }

        public enum E_IOL_OPTIONAL_INDICES : ushort
        {
            VendorName = 0x10,
            ProductName = 0x12,
            ProductID = 0x13,
            SerialNumber = 0x15
        }
    }
}

/*
 * Declares ModelEnum, an internal three-value enum whose None member is zero.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    internal enum ModelEnum
    {
        None,
        EI,
        PN
    }
}

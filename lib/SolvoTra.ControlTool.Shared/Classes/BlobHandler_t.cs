namespace SolvoTra.ControlTool.Shared.Classes
{
    /// <summary>
    /// The BLOB transfers of a port's device. A port holds one (PortBase_t.BlobHandler); no caller
    /// uses a BLOB service of it yet, so it holds nothing.
    /// </summary>
    public class BlobHandler_t
    {
    }
}

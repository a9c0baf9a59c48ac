using System;
using SolvoTra.ControlTool.SDK.Interfaces;

namespace SolvoTra.ControlTool.Shared.Classes
{
    /// <summary>
    /// The BLOB transfers of a port's device go through its ISDU handler. A port holds one
    /// (PortBase_t.BlobHandler); no caller uses a BLOB service of it yet, so it holds only the
    /// handler it would use.
    /// </summary>
    public class BlobHandler_t
    {
        public BlobHandler_t(IIsduHandler isduHandler)
        {
            _isduHandler = isduHandler ?? throw new ArgumentNullException(nameof(isduHandler));
        }

        private readonly IIsduHandler _isduHandler;
    }
}

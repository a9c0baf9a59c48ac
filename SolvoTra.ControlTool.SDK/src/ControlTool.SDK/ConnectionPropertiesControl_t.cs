using System.Windows.Controls;
using SolvoTra.ControlTool.SDK.Communication;

namespace SolvoTra.ControlTool.SDK.Types
{
    /// <summary>
    /// The settings view of a communication module: it shows a connection configuration and gives
    /// back the one the user made. A module's view overrides both methods.
    /// </summary>
    public class ConnectionPropertiesControl_t : UserControl
    {
        public virtual void SetConnectionProperties(IConnectionConfiguration connectionConfiguration)
        {
        }

        public virtual IConnectionConfiguration GetConnectionProperties()
        {
            return null;
        }
    }
}

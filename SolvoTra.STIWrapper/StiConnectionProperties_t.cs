/*
 * Exposes a single ConnectionConfigurationView, created with this instance, as the connection
 * properties control. Every read of ConnectionPropertiesControl returns that same view.
 */
using SolvoTra.CommunicationInterfaceWrapper;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.STIWrapper.Views;

namespace SolvoTra.STIWrapper
{
    public class StiConnectionProperties_t : IConnectionPropertiesUserControl
    {
        /// <summary>
        /// Implement connectionPropertiesControl in your class.
        /// </summary>
        private readonly ConnectionConfigurationView _connectionConfigurationView = new ConnectionConfigurationView();

        public ConnectionPropertiesControl_t ConnectionPropertiesControl
        {
            get
            {
                return _connectionConfigurationView;
            }
        }

        public StiConnectionProperties_t()
        {
        }
    }
}

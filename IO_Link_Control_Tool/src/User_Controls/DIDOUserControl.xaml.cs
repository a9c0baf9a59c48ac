/*
 * Drives one port's CQ output high or low from two buttons. The PortControl setter stores the port
 * and also makes it the DataContext, so the bindings follow whichever port is assigned. Each
 * handler runs a series of checks: the port exists, its master connection lists SetCQOutput, it is
 * a Port_t and its status is PortDI. Only then does it call the port's ServiceHandler.SetCQOutput
 * on a worker thread, with UIEnabled turned off. A failed result appears in a message box, while
 * an exception is logged instead of shown.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Classes;

    /// <summary>
    /// Interaction logic for DIDOUserControl.xaml
    /// </summary>
    public partial class DIDOUserControl : UserControl
    {
        public DIDOUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing field for PortControl. It is null until the host assigns a port, and both
        /// handlers route a null port to the "not supported" message.
        /// </summary>
        Classes.PortBase_t _portControl;
        public Classes.PortBase_t PortControl
        {
            get { return _portControl; }
            set
            {
                _portControl = value;
                DataContext = this.PortControl;
            }
        }

        private async void ButtonSetHigh_Click(object sender, RoutedEventArgs e)
        {
            // The null check must stay first: && short-circuits, so MasterConnection is never read
            // on a null port. A false on any of the tests lands in the "not supported"
            // branch.
            if ((this.PortControl != null) && this.PortControl.MasterConnection.Services[ControlTool.SDK.Enumerations.Service.SetCQOutput] && (this.PortControl.MasterConnection is Masters.MasterConnection_t) && (this.PortControl is Classes.Port_t))
            {
                // This direct cast cannot throw, because the condition above has already tested
                // that PortControl is a Port_t.
                Classes.Port_t port = (Classes.Port_t)this.PortControl;

                // The output is only written when StatusInfo is PortDI. Any other status shows the
                // error below without contacting the device.
                if (port.StatusInfo == ControlTool.SDK.Enumerations.StatusInfo.PortDI)
                {
                    try
                    {
                        // Turned off before the await and restored in the finally. The finally
                        // runs after success, after a failed result and after an exception, so
                        // UIEnabled never stays false.
                        port.UIEnabled = false;

                        // run the service on a separate thread:
                        ControlTool.SDK.Types.Result_t result = await Task.Run(() =>
                        {
                            // execute the service:
                            return port.ServiceHandler.SetCQOutput(true);
                        });

                        // check for any errors:
                        if (result != ControlTool.SDK.Types.Result_t.SuccessResult)
                        {
                            String message = "The requested service failed, the error message is: " + result.ErrorMessage + ".";
                            // The box title is the name of the ServiceResult value, so the user
                            // sees the failure category next to the error text.
                            ControlTool.SDK.Enumerations.ServiceResult serviceResult = result.ServiceResult;
                            MessageBox.Show(message, serviceResult.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception thrown inside SetCQOutput comes back through the await into
                        // this catch. It is written to the logger with the port name and the full
                        // exception text, no message box is shown, and the handler returns
                        // normally.
                        MessageLogger.Instance.LogError(port.FullName + ": Unhandled exception occurred while executing the 'SetCQOutput' service." + String.Format("{0} The error message: {1}.", Environment.NewLine, ex));
                    }
                    finally
                    {
                        port.UIEnabled = true;
                    }
                }
                else
                {
                    MessageBox.Show("The port status is not 'DigtialOutput', can't set the output to 'High'.", "Error");
                }
            }
            else
            {
                MessageBox.Show("The 'SetCQOutput' service is not supported by the Master / communication interface.", "Error");
            }
        }

        private async void ButtonSetLow_Click(object sender, RoutedEventArgs e)
        {
            // This is the same gate as the high handler, but without the MasterConnection_t type
            // test. The pattern variable port performs the Port_t cast in the same expression.
            if ((this.PortControl != null) && this.PortControl.MasterConnection.Services[ControlTool.SDK.Enumerations.Service.SetCQOutput] && (this.PortControl is Classes.Port_t port))
            {
                if (port.StatusInfo == ControlTool.SDK.Enumerations.StatusInfo.PortDI)
                {
                    try
                    {
                        // As in the high handler, UIEnabled stays false only while the worker
                        // thread runs SetCQOutput(false).
                        port.UIEnabled = false;

                        // run the service on a separate thread:
                        ControlTool.SDK.Types.Result_t result = await Task.Run(() =>
                        {
                            // execute the service:
                            return port.ServiceHandler.SetCQOutput(false);
                        });

                        // check for any errors:
                        if (result != ControlTool.SDK.Types.Result_t.SuccessResult)
                        {
                            String message = "The requested service failed, the error message is: " + result.ErrorMessage + ".";
                            ControlTool.SDK.Enumerations.ServiceResult serviceResult = result.ServiceResult;
                            MessageBox.Show(message, serviceResult.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged rather than shown, matching the high handler.
                        MessageLogger.Instance.LogError(port.FullName + ": Unhandled exception occurred while executing the 'SetCQOutput' service." + String.Format("{0} The error message: {1}.", Environment.NewLine, ex));
                    }
                    finally
                    {
                        // Re-enables the port on every exit from the try, whether it succeeded,
                        // failed or threw.
                        port.UIEnabled = true;
                    }
                }
                else
                {
                    MessageBox.Show("The port status is not 'DigtialOutput', can't set the output to 'Low'.", "Error");
                }
            }
            else
            {
                MessageBox.Show("The 'SetCQOutput' service is not supported by the Master / communication interface.", "Error");
            }
        }
    }
}

/*
 * Sets one port's IQ (pin 2) output high or low from two radio buttons. The PortControl setter
 * stores the port and makes it the DataContext. Each handler checks that the port exists, that its
 * connection lists SetIQOutput, that it is a Port_t and that Pin2Configuration is DigitalOutput.
 * Unlike the CQ path, it then calls SetIQOutput directly on the MasterConnection_t's
 * WiredCommunicationInterface, passing the port number and a one-byte value, on a worker thread.
 * Failed results go to a message box and exceptions go to the logger.
 */
namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Classes;
    using Masters;

    /// <summary>
    /// Interaction logic for IQDIDOUserControl.xaml
    /// </summary>
    public partial class IQDIDOUserControl : UserControl
    {
        public IQDIDOUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Backing field for PortControl. It is null until a port is assigned, which sends both
        /// handlers to the "not supported" branch.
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

        private async void RadioButtonHigh_Click(object sender, RoutedEventArgs e)
        {
            // The && order matters: a null port stops the test before MasterConnection is read,
            // and the pattern variable port binds the Port_t cast.
            if ((this.PortControl != null) && this.PortControl.MasterConnection.Services[ControlTool.SDK.Enumerations.Service.SetIQOutput] && (this.PortControl is Classes.Port_t port))
            {
                // The IQ line is only written when pin 2 is configured as a digital output.
                // Otherwise the error below is shown and nothing is sent.
                if (port.Pin2Configuration == ControlTool.SDK.Enumerations.Pin2Configuration.DigitalOutput)
                {
                    try
                    {
                        // If MasterConnection is not a MasterConnection_t, the try body does
                        // nothing: no service call and no message. The finally still sets
                        // UIEnabled to true.
                        if ((port.MasterConnection as MasterConnection_t) is MasterConnection_t masterConnection)
                        {
                            // Turned off only once a usable connection is found. The value sent to
                            // the device is a single byte holding 1.
                            port.UIEnabled = false;

                            // run the service on a separate thread:
                            ControlTool.SDK.Types.Result_t result = await Task.Run(() =>
                            {
                                // execute the service:
                                return masterConnection.WiredCommunicationInterface.SetIQOutput(port.PortNumber, new byte[] { 1 });
                            });

                            // check for any errors:
                            if (result != ControlTool.SDK.Types.Result_t.SuccessResult)
                            {
                                String message = "The requested service failed, the error message is: " + result.ErrorMessage + ".";
                                ControlTool.SDK.Enumerations.ServiceResult serviceResult = result.ServiceResult;
                                // The title shows the ServiceResult name and the body shows the
                                // result's error text.
                                MessageBox.Show(message, serviceResult.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from the worker thread comes back through the await into
                        // this catch and is logged with the port name, without a message box.
                        MessageLogger.Instance.LogError(port.FullName + ": Unhandled exception occurred while executing the 'SetIQOutput' service." + String.Format("{0} The error message: {1}.", Environment.NewLine, ex));
                    }
                    finally
                    {
                        // Restores UIEnabled on every exit from the try, including the case where
                        // the connection test failed.
                        port.UIEnabled = true;
                    }
                }
                else
                {
                    MessageBox.Show("The port's pin2 configuration is not 'DigtialOutput', can't set the output to 'High'.", "Error");
                }
            }
            else
            {
                MessageBox.Show("The 'SetIQOutput' service is not supported by the Master / communication interface.", "Error");
            }
        }

        private async void RadioButtonLow_Click(object sender, RoutedEventArgs e)
        {
            // The gate is identical to the high handler, so both buttons give the same messages
            // for an unsupported port.
            if ((this.PortControl != null) && this.PortControl.MasterConnection.Services[ControlTool.SDK.Enumerations.Service.SetIQOutput] && (this.PortControl is Classes.Port_t port))
            {
                if (port.Pin2Configuration == ControlTool.SDK.Enumerations.Pin2Configuration.DigitalOutput)
                {
                    try
                    {
                        if ((port.MasterConnection as MasterConnection_t) is MasterConnection_t masterConnection)
                        {
                            // new byte[1] below is a single byte initialised to 0, which is what
                            // distinguishes Low from High.
                            port.UIEnabled = false;

                            // run the service on a separate thread:
                            ControlTool.SDK.Types.Result_t result = await Task.Run(() =>
                            {
                                // execute the service:
                                return masterConnection.WiredCommunicationInterface.SetIQOutput(port.PortNumber, new byte[1]);
                            });

                            // check for any errors:
                            if (result != ControlTool.SDK.Types.Result_t.SuccessResult)
                            {
                                String message = "The requested service failed, the error message is: " + result.ErrorMessage + ".";
                                ControlTool.SDK.Enumerations.ServiceResult serviceResult = result.ServiceResult;
                                MessageBox.Show(message, serviceResult.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged rather than shown, as in the high handler.
                        MessageLogger.Instance.LogError(port.FullName + ": Unhandled exception occurred while executing the 'SetIQOutput' service." + String.Format("{0} The error message: {1}.", Environment.NewLine, ex));
                    }
                    finally
                    {
                        // Re-enables the port whether the call succeeded, failed, threw or was
                        // skipped.
                        port.UIEnabled = true;
                    }
                }
                else
                {
                    MessageBox.Show("The port's pin2 configuration is not 'DigtialOutput', can't set the output to 'Low'.", "Error");
                }
            }
            else
            {
                MessageBox.Show("The 'SetIQOutput' service is not supported by the Master / communication interface.", "Error");
            }
        }
    }
}

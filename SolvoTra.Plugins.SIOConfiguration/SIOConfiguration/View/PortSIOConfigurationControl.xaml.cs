/*
 * Shows the serial I/O settings of one device port as two sets of radio buttons, one for CQ and
 * one for IQ, and moves those settings between the device and the view. QuerieSupportedOptions
 * sends a request for the port's supported options through CommunicationInterface. It disables
 * every button, then enables only the ones the reply lists, and records in private flags which IQ
 * features exist. ActualizeState sends a second request for the current settings and checks the
 * matching buttons. CQSIOConfiguration and IQSIOConfiguration read the buttons back into
 * PortSIOConfiguration_t objects. The IQ one depends on the flags set by the supported-options
 * query, so that query should run first, and Port and CommunicationInterface must be set before
 * either request.
 */
using System;
using System.Windows.Controls;

using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Plugins.SIOConfiguration.Models;

namespace SolvoTra.Plugins.SIOConfiguration.View
{
    /// <summary>
    /// Interaction logic for PortSIOConfigurationControl.xaml
    /// </summary>
    public partial class PortSIOConfigurationControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Is IQ SIO supported?
        /// </summary>
        private bool _iqSIOSupported;

        /// <summary>
        /// Is IQ digital output supported?
        /// </summary>
        private bool _iqDigitalOutputSupported;

        /// <summary>
        /// Is IQ digital Input threshold supported?
        /// </summary>
        private bool _iqDigitalInputThresholdSupported;

        /// <summary>
        /// Is IQ digital input current strength supported?
        /// </summary>
        private bool _iqDigitalInputCurrentStrengthSupported;

        /// <summary>
        /// Is IQ digital output slope supported?
        /// </summary>
        private bool _iqDigitalOutputSlopeSupported;

        #endregion

        #region Properties 

        /// <summary>
        /// Gets or sets the currently selected port.
        /// </summary>
        /// <value>
        /// The currently selected port.
        /// </value>
        public ushort Port
        {
            // Port number passed into both request telegrams built by Converter; it is read at
            // each call, so changing it affects only later queries and not the buttons already
            // shown.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unified communication interface.
        /// </summary>
        /// <value>
        /// The unified communication interface.
        /// </value>
        public IUnifiedCommunication CommunicationInterface
        {
            // Channel used by QuerieSupportedOptions and ActualizeState; neither method checks it
            // for null, so an unassigned interface ends up as an exception that is only logged.
            get;
            set;
        }

        /// <summary>
        /// Gets the CQ SIO configuration.
        /// </summary>
        /// <value>
        /// The CQ SIO configuration.
        /// </value>
        internal PortSIOConfiguration_t CQSIOConfiguration
        {
            // Builds a new CQ configuration from the radio buttons on every read. Each setting
            // starts at a default (FLOATING, PUSHPULL, HIGH, FAST) and is replaced only when an
            // alternative button is checked; an IsChecked of null counts as unchecked. Unlike the
            // IQ getter it never returns null or NOT_APPLICABLE values, even when the CQ group box
            // was disabled by a failed query.
            get
            {
                // digital input mode
                E_DI_MODE_t diMode = E_DI_MODE_t.FLOATING;
                // NPN is tested before PNP, so if both were checked PNP would win; with neither
                // checked the mode stays FLOATING, which is why the floating button itself is
                // never read.
                if (RadioButtonCQDINPN.IsChecked ?? false)
                {
                    diMode = E_DI_MODE_t.NPN;
                }
                if (RadioButtonCQDIPNP.IsChecked ?? false)
                {
                    diMode = E_DI_MODE_t.PNP;
                }

                // digital output mode
                E_DO_MODE_t doMode = E_DO_MODE_t.PUSHPULL;
                // Same pattern as the input mode: PUSHPULL is the fallback, the push-pull button
                // is not read, and PNP overrides NPN if both are checked.
                if (RadioButtonCQDONPN.IsChecked ?? false)
                {
                    doMode = E_DO_MODE_t.NPN;
                }
                if (RadioButtonCQDOPNP.IsChecked ?? false)
                {
                    doMode = E_DO_MODE_t.PNP;
                }
                

                // digital input current strength
                E_DI_CURRENT_STRENGTH_t strength = E_DI_CURRENT_STRENGTH_t.HIGH;
                // HIGH is the fallback and the high-current button is not read; VERY_SMALL
                // overrides SMALL if both are checked.
                if (RadioButtonCQSmallCurrent.IsChecked ?? false)
                {
                    strength = E_DI_CURRENT_STRENGTH_t.SMALL;
                }
                if (RadioButtonCQVerySmallCurrent.IsChecked ?? false)
                {
                    strength = E_DI_CURRENT_STRENGTH_t.VERY_SMALL;
                }

                // digital output slope
                E_DO_SLOPE_t slope = E_DO_SLOPE_t.FAST;
                // Only the slow button is read, so any other state, including no selection at all,
                // yields FAST.
                if (RadioButtonCQDOSlowSlope.IsChecked ?? false)
                {
                    slope = E_DO_SLOPE_t.SLOW;
                }

                // threshold
                E_DI_THRESHOLD_t threshold = (RadioButtonCQThresholdType1.IsChecked ?? false) ? E_DI_THRESHOLD_t.TYPE_1 : E_DI_THRESHOLD_t.TYPE_2_3;

                // The threshold above depends on the type-1 button alone; for example, with
                // neither threshold button checked it becomes TYPE_2_3. A fresh object is created
                // on each read, so changing the returned object does not change the buttons.
                PortSIOConfiguration_t result = new PortSIOConfiguration_t()
                {
                    DigitalInputMode = diMode,
                    DigitalOutputMode = doMode,
                    DigitalInputCurrentStrength = strength,
                    DigitalInputThreshold = threshold,
                    DigitalOutputSlope = slope
                };

                return result;
            }

        }

        /// <summary>
        /// Gets the IQ SIO configuration.
        /// </summary>
        /// <value>
        /// The IQ SIO configuration.
        /// </value>
        internal PortSIOConfiguration_t IQSIOConfiguration
        {
            // Returns null unless IQ is supported, otherwise a new configuration in which features
            // the device did not report are marked NOT_APPLICABLE instead of being given a
            // default. Digital input mode has no separate support flag and is always read once IQ
            // is supported.
            get
            {
                // _iqSIOSupported becomes true only after a successful QuerieSupportedOptions
                // whose reply carried IQ options; before any query, or after a failed one, callers
                // get null and must handle it.
                if (!_iqSIOSupported)
                {
                    return null;
                }

                // digital input mode (supported)
                E_DI_MODE_t diMode = E_DI_MODE_t.FLOATING;
                // Same precedence as on CQ: PNP overrides NPN, and FLOATING is used when neither
                // is checked.
                if (RadioButtonIQDINPN.IsChecked ?? false)
                {
                    diMode = E_DI_MODE_t.NPN;
                }
                if (RadioButtonIQDIPNP.IsChecked ?? false)
                {
                    diMode = E_DI_MODE_t.PNP;
                }

                // set the value of unsupported modes
                E_DO_MODE_t doMode = E_DO_MODE_t.NOT_APPLICABLE;
                // These markers stay in the result for every feature whose flag is false, so the
                // caller can tell an absent feature from a chosen value.
                E_DI_CURRENT_STRENGTH_t strength = E_DI_CURRENT_STRENGTH_t.NOT_APPLICABLE;
                E_DI_THRESHOLD_t threshold = E_DI_THRESHOLD_t.NOT_APPLICABLE;
                E_DO_SLOPE_t slope = E_DO_SLOPE_t.NOT_APPLICABLE;

                // digital output mode (optional)
                if (_iqDigitalOutputSupported)
                {
                    // Inside the supported branch the defaults match the CQ getter: PUSHPULL
                    // unless NPN or PNP is checked.
                    doMode = E_DO_MODE_t.PUSHPULL;
                    if (RadioButtonIQDONPN.IsChecked ?? false)
                    {
                        doMode = E_DO_MODE_t.NPN;
                    }
                    if (RadioButtonIQDOPNP.IsChecked ?? false)
                    {
                        doMode = E_DO_MODE_t.PNP;
                    }
                }

                // digital input current strength (optional)
                if (_iqDigitalInputCurrentStrengthSupported)
                {
                    strength = E_DI_CURRENT_STRENGTH_t.HIGH; // default
                    // VERY_SMALL is tested last, so it overrides SMALL if both buttons were
                    // checked.
                    if (RadioButtonIQSmallCurrent.IsChecked ?? false)
                    {
                        strength = E_DI_CURRENT_STRENGTH_t.SMALL;
                    }
                    if (RadioButtonIQVerySmallCurrent.IsChecked ?? false)
                    {
                        strength = E_DI_CURRENT_STRENGTH_t.VERY_SMALL;
                    }
                }

                // digital input threshold (optional)
                if (_iqDigitalInputThresholdSupported)
                {
                    // TYPE_1 only when its button is checked; otherwise TYPE_2_3, even when no
                    // threshold button is checked.
                    threshold = (RadioButtonIQThresholdType1.IsChecked ?? false) ? E_DI_THRESHOLD_t.TYPE_1 : E_DI_THRESHOLD_t.TYPE_2_3;
                }

                // digital output slope (optional)
                if (_iqDigitalOutputSlopeSupported)
                {
                    slope = E_DO_SLOPE_t.FAST;  // default
                    // Only the slow button is read; any other state keeps FAST.
                    if (RadioButtonIQDOSlowSlope.IsChecked ?? false)
                    {
                        slope = E_DO_SLOPE_t.SLOW;
                    }
                }

                // Example: IQ supported, only input modes reported and NPN checked gives input NPN
                // with output mode, current strength, threshold and slope all NOT_APPLICABLE.
                PortSIOConfiguration_t result = new PortSIOConfiguration_t()
                {
                    DigitalInputMode = diMode,
                    DigitalOutputMode = doMode,
                    DigitalInputCurrentStrength = strength,
                    DigitalInputThreshold = threshold,
                    DigitalOutputSlope = slope
                };

                return result;
            }

        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PortSIOConfigurationControl"/> class.
        /// </summary>
        public PortSIOConfigurationControl()
        {
            // Creates the named radio buttons and group boxes from the XAML; every other member
            // reads or writes them, so none of them works before this call.
            this.InitializeComponent();
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Querie the supported options for each port of the device, and actualize the view
        /// </summary>
        public bool QuerieSupportedOptions()
        {
            // reset GUI
            RadioButtonCQDIPNP.IsEnabled = false;
            // Every CQ button is disabled first, so after a failed query none of them stays
            // enabled from an earlier successful one.
            RadioButtonCQDINPN.IsEnabled = false;
            RadioButtonCQDIFloating.IsEnabled = false;
            RadioButtonCQDOPNP.IsEnabled = false;
            RadioButtonCQDONPN.IsEnabled = false;
            RadioButtonCQDOPushPull.IsEnabled = false;
            RadioButtonCQThresholdType1.IsEnabled = false;
            RadioButtonCQThresholdType2_3.IsEnabled = false;
            RadioButtonCQHighCurrent.IsEnabled = false;
            RadioButtonCQSmallCurrent.IsEnabled = false;
            RadioButtonCQVerySmallCurrent.IsEnabled = false;
            RadioButtonCQDOSlowSlope.IsEnabled = false;
            RadioButtonCQDOFastSlope.IsEnabled = false;

            // IQ buttons are cleared the same way. The four per-feature IQ flags are not reset
            // here; they are reassigned only when the reply carries IQ options, and
            // IQSIOConfiguration reads them only when _iqSIOSupported is true.
            RadioButtonIQDIPNP.IsEnabled = false;
            RadioButtonIQDINPN.IsEnabled = false;
            RadioButtonIQDIFloating.IsEnabled = false;
            RadioButtonIQDOPNP.IsEnabled = false;
            RadioButtonIQDONPN.IsEnabled = false;
            RadioButtonIQDOPushPull.IsEnabled = false;
            RadioButtonIQThresholdType1.IsEnabled = false;
            RadioButtonIQThresholdType2_3.IsEnabled = false;
            RadioButtonIQHighCurrent.IsEnabled = false;
            RadioButtonIQSmallCurrent.IsEnabled = false;
            RadioButtonIQVerySmallCurrent.IsEnabled = false;
            RadioButtonIQDOSlowSlope.IsEnabled = false;
            RadioButtonIQDOFastSlope.IsEnabled = false;
            // Cleared before the request, so IQSIOConfiguration returns null if this query fails
            // or the port has no IQ support.
            this._iqSIOSupported = false;

            // Any exception in this block is caught below, logged, and turned into a return of
            // false, including one from an unassigned CommunicationInterface or from parsing the
            // reply.
            try
            {
                byte[] telegram;
                Result_t result;

                // query supported options
                result = this.CommunicationInterface.TransferData(Converter.GetSupportedSIOConfigurationsTelegram(this.Port), out telegram);

                // if result is OK
                if (result == Result_t.SuccessResult)
                {
                    // convert result to supported option models
                    SupportedSIOOptions_t cqSupportedOptions;
                    SupportedSIOOptions_t iqSupportedOptions;
                    // The converter splits one reply telegram into a CQ and an IQ options object;
                    // a null IQ object is treated below as no IQ SIO support.
                    Converter.TelegramToSupportedSIOConfigurations(telegram, out cqSupportedOptions, out iqSupportedOptions);
                    
                    // The CQ group is enabled on every successful reply, but each button inside
                    // stays disabled unless its value appears in a list below, so an empty list
                    // leaves that whole row unusable.
                    GroupBoxCQSIOConfiguration.IsEnabled = true;
                    // set the CQ supported GUI options
                    foreach (E_DI_MODE_t o in cqSupportedOptions.DigitalInputModeOptions)
                    {
                        // Values other than the three handled modes are skipped without error, and
                        // a value listed twice just enables the same button again.
                        if (o == E_DI_MODE_t.PNP)
                        {
                            RadioButtonCQDIPNP.IsEnabled = true;
                        }
                        else if (o == E_DI_MODE_t.NPN)
                        {
                            RadioButtonCQDINPN.IsEnabled = true;
                        }
                        else if (o == E_DI_MODE_t.FLOATING)
                        {
                            RadioButtonCQDIFloating.IsEnabled = true;
                        }
                    }
                    // Each of the remaining CQ lists is handled the same way: every listed value
                    // enables its button and unknown values are ignored.
                    foreach (E_DO_MODE_t o in cqSupportedOptions.DigitalOutputModeOptions)
                    {
                        if (o == E_DO_MODE_t.PNP)
                        {
                            RadioButtonCQDOPNP.IsEnabled = true;
                        }
                        else if (o == E_DO_MODE_t.NPN)
                        {
                            RadioButtonCQDONPN.IsEnabled = true;
                        }
                        else if (o == E_DO_MODE_t.PUSHPULL)
                        {
                            RadioButtonCQDOPushPull.IsEnabled = true;
                        }

                    }

                    foreach (E_DI_THRESHOLD_t o in cqSupportedOptions.DigitalInputThresholdOptions)
                    {
                        if (o == E_DI_THRESHOLD_t.TYPE_1)
                        {
                            RadioButtonCQThresholdType1.IsEnabled = true;
                        }
                        else if (o == E_DI_THRESHOLD_t.TYPE_2_3)
                        {
                            RadioButtonCQThresholdType2_3.IsEnabled = true;
                        }
                    }
                    foreach (E_DI_CURRENT_STRENGTH_t o in cqSupportedOptions.DigitalInputCurrentStrengthOptions)
                    {
                        if (o == E_DI_CURRENT_STRENGTH_t.HIGH)
                        {
                            RadioButtonCQHighCurrent.IsEnabled = true;
                        }
                        else if (o == E_DI_CURRENT_STRENGTH_t.SMALL)
                        {
                            RadioButtonCQSmallCurrent.IsEnabled = true;
                        }
                        else if (o == E_DI_CURRENT_STRENGTH_t.VERY_SMALL)
                        {
                            RadioButtonCQVerySmallCurrent.IsEnabled = true;
                        }
                    }

                    foreach (E_DO_SLOPE_t o in cqSupportedOptions.DigitalOutputSlopeOptions)
                    {
                        if (o == E_DO_SLOPE_t.SLOW)
                        {
                            RadioButtonCQDOSlowSlope.IsEnabled = true;
                        }
                        else if (o == E_DO_SLOPE_t.FAST)
                        {
                            RadioButtonCQDOFastSlope.IsEnabled = true;
                        }
                    }

                    // set the IQ supported GUI options
                    if (iqSupportedOptions != null)
                    {
                        // Setting _iqSIOSupported here is what lets IQSIOConfiguration return a
                        // configuration instead of null.
                        GroupBoxIQSIOConfiguration.IsEnabled = true;
                        this._iqSIOSupported = true;

                        // Input modes have no Count check or flag, so an empty list leaves all
                        // three IQ input buttons disabled while IQSIOConfiguration still reports a
                        // mode, FLOATING by default.
                        foreach (E_DI_MODE_t o in iqSupportedOptions.DigitalInputModeOptions)
                        {
                            if (o == E_DI_MODE_t.PNP)
                            {
                                RadioButtonIQDIPNP.IsEnabled = true;
                            }
                            else if (o == E_DI_MODE_t.NPN)
                            {
                                RadioButtonIQDINPN.IsEnabled = true;
                            }
                            else if (o == E_DI_MODE_t.FLOATING)
                            {
                                RadioButtonIQDIFloating.IsEnabled = true;
                            }
                        }

                        // An empty list means IQ lacks this feature: the flag becomes false and
                        // IQSIOConfiguration then writes NOT_APPLICABLE for digital output mode.
                        // Current strength, threshold and slope below follow the same pattern.
                        if (iqSupportedOptions.DigitalOutputModeOptions.Count > 0)
                        {
                            this._iqDigitalOutputSupported = true;
                            foreach (E_DO_MODE_t o in iqSupportedOptions.DigitalOutputModeOptions)
                            {
                                if (o == E_DO_MODE_t.PNP)
                                {
                                    RadioButtonIQDOPNP.IsEnabled = true;
                                }
                                else if (o == E_DO_MODE_t.NPN)
                                {
                                    RadioButtonIQDONPN.IsEnabled = true;
                                }
                                else if (o == E_DO_MODE_t.PUSHPULL)
                                {
                                    RadioButtonIQDOPushPull.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            this._iqDigitalOutputSupported = false;
                        }


                        // A non-empty list switches the current-strength row on for IQ; otherwise
                        // the flag becomes false and the row's buttons stay disabled from the
                        // reset.
                        if (iqSupportedOptions.DigitalInputCurrentStrengthOptions.Count > 0)
                        {
                            this._iqDigitalInputCurrentStrengthSupported = true;
                            foreach (E_DI_CURRENT_STRENGTH_t o in iqSupportedOptions.DigitalInputCurrentStrengthOptions)
                            {
                                if (o == E_DI_CURRENT_STRENGTH_t.HIGH)
                                {
                                    RadioButtonIQHighCurrent.IsEnabled = true;
                                }
                                else if (o == E_DI_CURRENT_STRENGTH_t.SMALL)
                                {
                                    RadioButtonIQSmallCurrent.IsEnabled = true;
                                }
                                else if (o == E_DI_CURRENT_STRENGTH_t.VERY_SMALL)
                                {
                                    RadioButtonIQVerySmallCurrent.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            this._iqDigitalInputCurrentStrengthSupported = false;
                        }


                        // Same rule for the input threshold: the flag decides whether
                        // IQSIOConfiguration reports a threshold or NOT_APPLICABLE.
                        if (iqSupportedOptions.DigitalInputThresholdOptions.Count > 0)
                        {
                            this._iqDigitalInputThresholdSupported = true;
                            foreach (E_DI_THRESHOLD_t o in iqSupportedOptions.DigitalInputThresholdOptions)
                            {
                                if (o == E_DI_THRESHOLD_t.TYPE_1)
                                {
                                    RadioButtonIQThresholdType1.IsEnabled = true;
                                }
                                else if (o == E_DI_THRESHOLD_t.TYPE_2_3)
                                {
                                    RadioButtonIQThresholdType2_3.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            this._iqDigitalInputThresholdSupported = false;
                        }


                        // Same rule for the output slope, the last optional IQ feature.
                        if (iqSupportedOptions.DigitalOutputSlopeOptions.Count > 0)
                        {
                            this._iqDigitalOutputSlopeSupported = true;
                            foreach (E_DO_SLOPE_t o in iqSupportedOptions.DigitalOutputSlopeOptions)
                            {
                                if (o == E_DO_SLOPE_t.SLOW)
                                {
                                    RadioButtonIQDOSlowSlope.IsEnabled = true;
                                }
                                else if (o == E_DO_SLOPE_t.FAST)
                                {
                                    RadioButtonIQDOFastSlope.IsEnabled = true;
                                }
                            }
                        }
                        else
                        {
                            this._iqDigitalOutputSlopeSupported = false;
                        }
                    }
                    else  // IQ doesn't support SIO, then don't make the GUI elements available
                    {
                        // Only the group box is disabled; its buttons were already disabled by the
                        // reset above, and _iqSIOSupported keeps the false value set there.
                        GroupBoxIQSIOConfiguration.IsEnabled = false;
                    }

                    // True means the reply was parsed and the view updated, whether or not IQ is
                    // supported.
                    return true;
                }

                // Reached when the transfer returned something other than success; the service
                // result and error message are logged, then the method returns false.
                SIOConfigurationControl.Logger.LogError("SIO CONFIGURATION: querying the supported SIO configurations resulted in an error, " +
                    string.Format(
                    "the service result is: {0}, the error message is {1}.",
                    result.ServiceResult,
                    result.ErrorMessage));

                // Disable for an unknown reason that the SIO configuration is not supported
                GroupBoxIQSIOConfiguration.IsEnabled = false;
                // Both groups are disabled on this path, unlike the exception path, which leaves
                // the group boxes in whatever enabled state they already had.
                GroupBoxCQSIOConfiguration.IsEnabled = false;
            }
            catch (Exception ex)
            {
                SIOConfigurationControl.Logger.LogError(string.Format(
                    "{0}: unhandled exception occurred, the error message is {1}.", "SIO CONFIGURATION", ex));
            }

            // Reached on both failure paths: a non-success result or a caught exception.
            return false;            
        }

        /// <summary>
        /// Actualizes the plugin's state.
        /// </summary>
        public void ActualizeState()
        {
            // Reads the port's current settings from the device and checks the matching buttons.
            // It has no return value, so failures show only in the log. It ignores the support
            // flags and IsEnabled, so a reported value can check a disabled button, and a value
            // outside the handled cases checks nothing and leaves the earlier selection in place.
            try
            {
                byte[] telegram;
                Result_t result;

                // querying the current settings
                result = this.CommunicationInterface.TransferData(
                    Converter.GetSIOConfigurationTelegram(this.Port), out telegram);

                // if result was OK
                if (result == Result_t.SuccessResult)
                {
                    PortSIOConfiguration_t cqConfiguration;
                    PortSIOConfiguration_t iqConfiguration;

                    // Either output may be null; a null one leaves that group's buttons exactly as
                    // they were.
                    Converter.TelegramToSIOConfiguration(telegram, out cqConfiguration, out iqConfiguration);

                    // set the CQ SIO configuration GUI options
                    if (cqConfiguration != null)
                    {
                        // Only the matching button is set to true and no button is set to false
                        // here; the checked states left behind depend on how the buttons are
                        // grouped in the XAML.
                        if (cqConfiguration.DigitalInputMode == E_DI_MODE_t.PNP)
                        {
                            RadioButtonCQDIPNP.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalInputMode == E_DI_MODE_t.NPN)
                        {
                            RadioButtonCQDINPN.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalInputMode == E_DI_MODE_t.FLOATING)
                        {
                            RadioButtonCQDIFloating.IsChecked = true;
                        }

                        if (cqConfiguration.DigitalOutputMode == E_DO_MODE_t.PNP)
                        {
                            RadioButtonCQDOPNP.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalOutputMode == E_DO_MODE_t.NPN)
                        {
                            RadioButtonCQDONPN.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalOutputMode == E_DO_MODE_t.PUSHPULL)
                        {
                            RadioButtonCQDOPushPull.IsChecked = true;
                        }

                        if (cqConfiguration.DigitalInputThreshold == E_DI_THRESHOLD_t.TYPE_1)
                        {
                            RadioButtonCQThresholdType1.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalInputThreshold == E_DI_THRESHOLD_t.TYPE_2_3)
                        {
                            RadioButtonCQThresholdType2_3.IsChecked = true;
                        }

                        if (cqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.HIGH)
                        {
                            RadioButtonCQHighCurrent.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.SMALL)
                        {
                            RadioButtonCQSmallCurrent.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.VERY_SMALL)
                        {
                            RadioButtonCQVerySmallCurrent.IsChecked = true;
                        }

                        if (cqConfiguration.DigitalOutputSlope == E_DO_SLOPE_t.SLOW)
                        {
                            RadioButtonCQDOSlowSlope.IsChecked = true;
                        }
                        else if (cqConfiguration.DigitalOutputSlope == E_DO_SLOPE_t.FAST)
                        {
                            RadioButtonCQDOFastSlope.IsChecked = true;
                        }
                    }

                    // set the IQ SIO configuration GUI options
                    if (iqConfiguration != null && iqConfiguration != PortSIOConfiguration_t.NotApplicable)
                    {
                        // Reached only when the IQ configuration is neither null nor equal to
                        // PortSIOConfiguration_t.NotApplicable; in either of those cases all IQ
                        // buttons keep their previous state. Input mode has no NOT_APPLICABLE
                        // guard, which matches IQSIOConfiguration always filling it in.
                        if (iqConfiguration.DigitalInputMode == E_DI_MODE_t.PNP)
                        {
                            RadioButtonIQDIPNP.IsChecked = true;
                        }
                        else if (iqConfiguration.DigitalInputMode == E_DI_MODE_t.NPN)
                        {
                            RadioButtonIQDINPN.IsChecked = true;
                        }
                        else if (iqConfiguration.DigitalInputMode == E_DI_MODE_t.FLOATING)
                        {
                            RadioButtonIQDIFloating.IsChecked = true;
                        }

                        // Each optional IQ feature is skipped when reported as NOT_APPLICABLE, the
                        // same marker IQSIOConfiguration writes for missing features. Example: a
                        // reply with output mode NOT_APPLICABLE and slope FAST checks only the
                        // fast-slope button among the output settings.
                        if (iqConfiguration.DigitalOutputMode != E_DO_MODE_t.NOT_APPLICABLE)
                        {
                            if (iqConfiguration.DigitalOutputMode == E_DO_MODE_t.PNP)
                            {
                                RadioButtonIQDOPNP.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalOutputMode == E_DO_MODE_t.NPN)
                            {
                                RadioButtonIQDONPN.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalOutputMode == E_DO_MODE_t.PUSHPULL)
                            {
                                RadioButtonIQDOPushPull.IsChecked = true;
                            }
                        }

                        // Slope follows the same guard; SLOW and FAST are the only values that
                        // check a button.
                        if (iqConfiguration.DigitalOutputSlope != E_DO_SLOPE_t.NOT_APPLICABLE)
                        {
                            if (iqConfiguration.DigitalOutputSlope == E_DO_SLOPE_t.SLOW)
                            {
                                RadioButtonIQDOSlowSlope.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalOutputSlope == E_DO_SLOPE_t.FAST)
                            {
                                RadioButtonIQDOFastSlope.IsChecked = true;
                            }
                        }

                        // Threshold guard: TYPE_1 and TYPE_2_3 each check their own button, and
                        // anything else changes nothing.
                        if (iqConfiguration.DigitalInputThreshold != E_DI_THRESHOLD_t.NOT_APPLICABLE)
                        {
                            if (iqConfiguration.DigitalInputThreshold == E_DI_THRESHOLD_t.TYPE_1)
                            {
                                RadioButtonIQThresholdType1.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalInputThreshold == E_DI_THRESHOLD_t.TYPE_2_3)
                            {
                                RadioButtonIQThresholdType2_3.IsChecked = true;
                            }
                        }

                        // Current strength guard, covering HIGH, SMALL and VERY_SMALL in the same
                        // way.
                        if (iqConfiguration.DigitalInputCurrentStrength != E_DI_CURRENT_STRENGTH_t.NOT_APPLICABLE)
                        {
                            if (iqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.HIGH)
                            {
                                RadioButtonIQHighCurrent.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.SMALL)
                            {
                                RadioButtonIQSmallCurrent.IsChecked = true;
                            }
                            else if (iqConfiguration.DigitalInputCurrentStrength == E_DI_CURRENT_STRENGTH_t.VERY_SMALL)
                            {
                                RadioButtonIQVerySmallCurrent.IsChecked = true;
                            }
                        }
                    }
                }
                else
                {
                    // A non-success transfer logs the service result and error message and changes
                    // no buttons.
                    SIOConfigurationControl.Logger.LogError("SIO CONFIGURATION: getting the SIO configurations resulted in an error, " +
                    string.Format(
                    "the service result is: {0}, the error message is {1}.",
                    result.ServiceResult,
                    result.ErrorMessage));
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and not rethrown; buttons checked before it was raised
                // stay checked, so the view may show a partly updated state.
                SIOConfigurationControl.Logger.LogError("SIO CONFIGURATION: unhandled exception occurred while getting the SIO configuration" +
                    string.Format(", the error message is {0}.", e));
            }
        }

        #endregion.
    }
}

/*
 * Shows the parameters of one IO-Link port as a navigation tree of IODD menus, a parameter grid
 * and a custom ISDU request panel, all bound to a single MenuStructureViewModel_t. Reads and
 * writes of a single element go through HandleRequest, which issues an asynchronous ISDU request,
 * writes the answer into the IODD and refreshes the element. Read All and Write All run a block
 * transaction on a worker thread, wrapped in start and end system commands when the device
 * supports block parametrization, and apply the collected responses on the UI thread afterwards.
 * SetIodd subscribes to the IODD's conditional variable event so condition changes rebuild the
 * menus, and ResetViewModel removes that subscription. The layout switches between side-by-side
 * and stacked depending on the control's width.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.ViewModels;
using SolvoTra.IO_Link_Control_Tool.Resources;
using SolvoTra.IOLink.IODD.Types;
using ElementBase_t = SolvoTra.ControlTool.Shared.ViewModels.ElementBase_t;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
    /// <summary>
    /// Interaction logic for MenuStructureUserControl.xaml
    /// </summary>
    public partial class MenuStructureUserControl : UserControl
    {
        /// <summary>
        /// Compared as a pair against ErrorCode and AdditionalErrorCode after an upload or download
        /// end command fails; only when both match is the inconsistent-parameter-set dialog shown
        /// instead of the generic system command error.
        /// </summary>
        public const byte InvalidParameterSetErrorCode = 0x80;
        public const byte InvalidParameterSetAdditionalCode = 0x41;

        /// <summary>
        /// The system command requests are built once per control and reused for every block
        /// transaction started by Read All and Write All.
        /// </summary>
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamUploadStartRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterUploadStart);
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamUploadEndRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterUploadEnd);
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamDownloadStartRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterDownloadStart);
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamDownloadEndRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterDownloadEnd);
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamDownloadStoreRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterDownloadStore);
        private readonly ControlTool.Shared.Classes.SystemCommandWriteRequest_t ParamBreakRequest = new ControlTool.Shared.Classes.SystemCommandWriteRequest_t(StandardSystemCommands.ParameterBreak);

        public MenuStructureViewModel_t MenuStructureViewModel => _menuStructureViewModel;
        /// <summary>
        /// Delegates to the view model, so the port seen here and the one the bindings use are
        /// always the same object.
        /// </summary>
        public Classes.PortBase_t Port { get => _menuStructureViewModel.Port; set { _menuStructureViewModel.Port = value; } }
        /// <summary>
        /// Null when no port is assigned; HandleRequest checks for this, while the block
        /// transactions and the custom request panel use it directly.
        /// </summary>
        public ControlTool.Shared.Classes.IsduHandler_t IsduHandler => Port?.IsduHandler;

        /// <summary>
        /// Created once and never replaced; the constructor binds it as DataContext, so replacing
        /// it would detach every XAML binding.
        /// </summary>
        private readonly MenuStructureViewModel_t _menuStructureViewModel = new MenuStructureViewModel_t();

        /// <summary>
        /// Set by ComboBox_GotFocus and cleared at the end of every ComboBox_LostFocus, so a lost
        /// focus writes only when a focus gain came first.
        /// </summary>
        private bool _editableElementGotFocus = false;

        public MenuStructureUserControl()
        {
            InitializeComponent();
            // Assigned after InitializeComponent so the XAML bindings resolve against this
            // control's view model.
            this.DataContext = _menuStructureViewModel;
        }

        /// <summary>
        /// Each call adds another subscription. ResetViewModel unsubscribes through the view
        /// model's Iodd, so the handler is removed only when that is the same instance passed here.
        /// </summary>
        public void SetIodd(IOLinkDeviceDescriptionBase_t iodd)
        {
            iodd.ConditionalVariableChanged += MenuConditionChanged_EventHandler;

            // When the device is already operating, the values behind the menu conditions are read
            // at once so the first menus reflect the device state.
            if (_menuStructureViewModel.DeviceOperates)
            {
                ReadConditionalParameters();
            }
        }

        public void ResetViewModel()
        {
            if(_menuStructureViewModel.Iodd != null)
            {
                // Unsubscribing before Reset keeps a stale IODD from refreshing this control's
                // menus after it is replaced.
                _menuStructureViewModel.Iodd.ConditionalVariableChanged -= MenuConditionChanged_EventHandler;
            }

            _menuStructureViewModel.Reset();
            // Clears the custom ISDU request and answer text that ButtonCustomIsduRead_Click
            // wrote.
            RichTextBoxisduAnswer.Document.Blocks.Clear();
        }

        public void SetUserRole(UserRole userRole)
        {
            _menuStructureViewModel.SelectedUserRole = userRole;
        }

        public void RefreshMenus()
        {
            // Rebuilds the menus from the current conditions and then tells the user through the
            // notification bar that the structure changed.
            _menuStructureViewModel.RefreshMenus();
            NotificationControl.SetNotification(NotificationUserControl.NotificationType.Notification, "Menu structure changed");
        }

        /// <summary>
        /// Asks every element of the menu currently shown to refresh its displayed value; elements
        /// of other menus are not touched.
        /// </summary>
        public void UpdateCurrentMenu()
        {
            foreach (ElementBase_t obj in _menuStructureViewModel.MenuElements)
                obj.UpdateValue();
        }

        /// <summary>
        /// Side-by-side layout: navigation in column 0, the splitter in column 1 resizing columns,
        /// and parameters in column 2, each spanning all three rows. All four grid properties are
        /// set on each element so that every value left by SetCompactView is overwritten.
        /// </summary>
        private void SetExtendedView()
        {
            Grid.SetColumn(GroupBoxNavigation, 0);
            Grid.SetRow(GroupBoxNavigation, 0);
            Grid.SetRowSpan(GroupBoxNavigation, 3);
            Grid.SetColumnSpan(GroupBoxNavigation, 1);

            Grid.SetColumn(GridSplitterParameters, 1);
            Grid.SetRow(GridSplitterParameters, 0);
            Grid.SetRowSpan(GridSplitterParameters, 3);
            Grid.SetColumnSpan(GridSplitterParameters, 1);
            this.GridSplitterParameters.ResizeDirection = GridResizeDirection.Columns;

            Grid.SetColumn(GroupBoxParameters, 2);
            Grid.SetRow(GroupBoxParameters, 0);
            Grid.SetRowSpan(GroupBoxParameters, 3);
            Grid.SetColumnSpan(GroupBoxParameters, 1);
        }

        /// <summary>
        /// Stacked layout: navigation in row 0, the splitter in row 1 resizing rows, and parameters
        /// in row 2, each spanning all three columns. This mirrors SetExtendedView, so the two can
        /// be switched in either direction any number of times.
        /// </summary>
        private void SetCompactView()
        {
            Grid.SetColumn(GroupBoxNavigation, 0);
            Grid.SetRow(GroupBoxNavigation, 0);
            Grid.SetRowSpan(GroupBoxNavigation, 1);
            Grid.SetColumnSpan(GroupBoxNavigation, 3);

            Grid.SetColumn(GridSplitterParameters, 0);
            Grid.SetRow(GridSplitterParameters, 1);
            Grid.SetRowSpan(GridSplitterParameters, 1);
            Grid.SetColumnSpan(GridSplitterParameters, 3);
            this.GridSplitterParameters.ResizeDirection = GridResizeDirection.Rows; 

            Grid.SetColumn(GroupBoxParameters, 0);
            Grid.SetRow(GroupBoxParameters, 2);
            Grid.SetRowSpan(GroupBoxParameters, 1);
            Grid.SetColumnSpan(GroupBoxParameters, 3);
        }

        /// <summary>
        /// The IODD may raise this event from a non-UI thread, for example while the block read
        /// applies answers or a read request completes. In that case RefreshMenus is queued with
        /// BeginInvoke at Background priority, which does not block the raising thread; on the UI
        /// thread it runs directly.
        /// </summary>
        private void MenuConditionChanged_EventHandler(object sender, EventArgs args)
        {
            if(Application.Current.Dispatcher.CheckAccess() == false)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(RefreshMenus), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                RefreshMenus();
            }
        }

        /// <summary>
        /// Reads every selected readable element as one block. The ISDU traffic runs inside
        /// Task.Run, and the responses are collected in a list and written into the IODD only after
        /// the await, back on the UI thread, and only when the worker reports success.
        /// </summary>
        private async void ButtonReadAll_Click(object sender, RoutedEventArgs e)
        {
            var abortRequested = false;
            // The status control raises AbortRequested on the UI thread; the flag it sets is
            // polled by the worker before each request, so an abort takes effect between requests
            // and never interrupts one already issued.
            ParametrizationStatusUserControl.OnAbortRequested abortHandler = () => abortRequested = true;

            var elementsSelected = _menuStructureViewModel.GetSelectedElements(MenuStructureViewModel_t.ParameterRestrictions.ReadableOnly);

            var isduRequests = elementsSelected.ConvertAll(x => new ControlTool.Shared.Classes.ReadRequest_t(x));

            // A block needs at least two elements. Zero selected shows the readable-elements
            // warning and one selected shows the single-selection warning; in both cases nothing
            // is sent and the UI is left enabled.
            if (isduRequests.Count == 0)
            {
                MessageBox.Show(TextResources.blockParameterErrorReadableDialogString,
                    TextResources.warningString, MessageBoxButton.OK);
                return;
            }
            else if (isduRequests.Count == 1)
            {
                MessageBox.Show(TextResources.blockParameterSingleSelectionDialogString,
                    TextResources.warningString, MessageBoxButton.OK);
                return;
            }

            var isduResponses = new List<IIsduResponse>();

            // Decides whether the reads are framed by upload start and upload end, and whether an
            // abort sends ParameterBreak.
            var blockParametrizationSupported = _menuStructureViewModel.Iodd.DeviceBasicInfo.BlockParameter;

            var finished = true;
            var count = 0;

            _menuStructureViewModel.ParametrizationStatusVisible = true;
            // The port UI stays disabled until the finally block, which restores it whatever the
            // outcome.
            _menuStructureViewModel.Port.UIEnabled = false;

            // The status control is sized to the request count; the worker reports progress with
            // count++, which passes the old value. With 3 requests it receives 0, 1 and 2.
            ParametrizationStatusControl.Setup(isduRequests.Count);
            ParametrizationStatusControl.AbortRequested += abortHandler;

            try
            {
                // The lambda returns true when the collected responses should be applied and false
                // when they should be discarded. An exception inside it skips the apply step and
                // is logged by the outer catch.
                finished = await Task.Run(() => 
                {
                    // Parameter upload start.
                    IIsduResponse isduResponse = null;
                    // If upload start is rejected, no parameter is read and nothing is applied.
                    if (blockParametrizationSupported)
                    {
                        isduResponse = IsduHandler.IssueRequest(ParamUploadStartRequest);
                        if (!isduResponse.IsSuccess)
                        {
                            MessageBox.Show(String.Format(TextResources.startSystemCommandErrorMessageString, StandardSystemCommands.ParameterUploadStart.ToString(), isduResponse.ErrorMessage), TextResources.errorString);
                            return false;
                        }
                    }

                    // Worked case: with 3 requests and an abort after the second, the loop stops
                    // before the third and isduResponses holds 2 entries.
                    foreach (var isduRequest in isduRequests)
                    {
                        if (abortRequested)
                            break;

                        isduResponse = IsduHandler.IssueRequest(isduRequest);
                        // A request that did not finish at all ends the whole transaction, and the
                        // responses gathered so far are discarded. A finished request with a
                        // negative response is kept and handled in the apply step.
                        if (isduResponse.IsRequestFinished)
                        {
                            isduResponses.Add(isduResponse);
                        }
                        else
                        {
                            MessageBox.Show(TextResources.communicationErrorString, TextResources.errorString);
                            return false;
                        }

                        ParametrizationStatusControl.Update(count++);
                    }

                    // On abort with block parametrization, ParameterBreak is sent and false is
                    // returned, so nothing read so far is applied. Without block parametrization
                    // there is no transaction to cancel, so true is returned and the responses
                    // read before the abort are applied.
                    if (abortRequested)
                    {
                        if (blockParametrizationSupported)
                        {
                            isduResponse = IsduHandler.IssueRequest(ParamBreakRequest);
                            if (isduResponse.IsSuccess)
                            {
                                if (!isduResponse.IsSuccess)
                                {
                                    MessageBox.Show(string.Format(TextResources.isduNegativeResponseErrorMessageString, isduResponse.ErrorMessage), TextResources.errorString);
                                }
                            }
                            else
                            {
                                MessageBox.Show(string.Format(TextResources.abortFaileddString, isduResponse.ErrorMessage ?? string.Empty), TextResources.errorString);
                            }
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else 
                    {
                        // Without an upload end failure the method reaches true; with block
                        // parametrization off, no end command is sent at all.
                        if (blockParametrizationSupported)
                        {
                            // Parameter upload end.
                            isduResponse = IsduHandler.IssueRequest(ParamUploadEndRequest);
                            if (!isduResponse.IsSuccess)
                            {
                                // The matching code pair gets its own dialog; any other failure is
                                // reported with the generic system command error naming
                                // ParameterUploadEnd.
                                if (isduResponse.ErrorCode == InvalidParameterSetErrorCode && isduResponse.AdditionalErrorCode == InvalidParameterSetAdditionalCode)
                                {
                                    MessageBox.Show(TextResources.inconsistenParameterSetErrorDescriptionString, TextResources.inconsistenParameterSetErrorTitleString);
                                }
                                else
                                {
                                    MessageBox.Show(String.Format(TextResources.startSystemCommandErrorMessageString, StandardSystemCommands.ParameterUploadEnd.ToString(), isduResponse.ErrorMessage), TextResources.errorString);
                                }
                                return false;
                            }
                        }

                        return true;
                    }
                });

                // Runs on the UI thread again, so SetIsduAnswer and the element updates that
                // follow happen where the bound controls live.
                if (finished)
                {
                    foreach (var isduResponse in isduResponses)
                    {
                        // Set received data in IODD.
                        if (isduResponse.IsSuccess)
                        {
                            // A failure while applying one answer is only logged, so the remaining
                            // responses are still applied.
                            try
                            {
                                _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.Read, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                            }
                            catch (Exception ex)
                            {
                                MessageLogger.Instance.LogError($"An unhandled exception occurred while setting the ISDU data.{Environment.NewLine}The error message is: {ex}.");
                            }
                        }
                        else
                        {
                            // Only a response with both codes non-zero is stored as ReadError with
                            // an IODD or standard error text. If either code is zero, for example
                            // ErrorCode 0x80 with AdditionalErrorCode 0, the element shows the
                            // timeout text and the IODD is not updated.
                            if (isduResponse.ErrorCode > 0 && isduResponse.AdditionalErrorCode > 0)
                            {
                                _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.ReadError, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                                (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.SetErrorMessage(GetIsduErrorMessage(isduResponse.ErrorCode, isduResponse.AdditionalErrorCode));
                            }
                            else
                            {
                                (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.SetErrorMessage(TextResources.timeoutedString);
                            }
                        }
                        (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.UpdateValue();
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception in the transaction or the apply loop ends up here and is only
                // logged; the finally block still restores the UI.
                MessageLogger.Instance.LogError($"An unhandled exception occurred during the parametrization.{Environment.NewLine}The error message is: {ex}.");
            }
            finally
            {
                // Restores the UI and detaches abortHandler; without the detach, each click would
                // leave another handler on the status control capturing an old flag.
                _menuStructureViewModel.Port.UIEnabled = true;
                _menuStructureViewModel.ParametrizationStatusVisible = false;
                ParametrizationStatusControl.ViewModel.Reset();
                ParametrizationStatusControl.AbortRequested -= abortHandler;
            }
        }

        /// <summary>
        /// Mirrors ButtonReadAll_Click for writable elements, using download start and end, or
        /// download store, as the framing commands and storing the answers as Write or WriteError.
        /// </summary>
        private async void ButtonWriteAll_Click(object sender, RoutedEventArgs e)
        {
            var abortRequested = false;
            ParametrizationStatusUserControl.OnAbortRequested abortHandler = () => abortRequested = true;

            var elementsSelected = _menuStructureViewModel.GetSelectedElements(MenuStructureViewModel_t.ParameterRestrictions.WritableOnly);

            var isduRequests = elementsSelected.ConvertAll(x => new ControlTool.Shared.Classes.WriteRequest_t(x));

            if (isduRequests.Count == 0)
            {
                MessageBox.Show(TextResources.blockParameterErrorWriteableDialogString,
                    TextResources.warningString, MessageBoxButton.OK);
                return;
            }
            else if (isduRequests.Count == 1)
            {
                MessageBox.Show(TextResources.blockParameterSingleSelectionDialogString,
                    TextResources.warningString, MessageBoxButton.OK);
                return;
            }

            var isduResponses = new List<IIsduResponse>();

            // Starts as the device's data storage flag, so a device without data storage always
            // ends with ParameterDownloadEnd.
            var triggerDSOnDownloadEnd = _menuStructureViewModel.Iodd.DeviceBasicInfo.DataStorageSupported;

            var blockParametrizationSupported = _menuStructureViewModel.Iodd.DeviceBasicInfo.BlockParameter;

            var finished = true;
            var count = 0;

            // For a device with data storage, the application setting decides. Supported with the
            // setting off gives ParameterDownloadEnd; supported with the setting on gives
            // ParameterDownloadStore.
            if (_menuStructureViewModel.Iodd != null && _menuStructureViewModel.Iodd.DeviceBasicInfo.DataStorageSupported)
            {
                // Only trigger DS on download end, if supported by device and configured in application settings.
                triggerDSOnDownloadEnd = ApplicationSettings_t.Instance.TriggerDataStorageUploadOnBlockParametrization;
            }

            _menuStructureViewModel.ParametrizationStatusVisible = true;
            _menuStructureViewModel.Port.UIEnabled = false;

            ParametrizationStatusControl.Setup(isduRequests.Count);
            ParametrizationStatusControl.AbortRequested += abortHandler;

            try
            {
                // Same control flow as the block read: the lambda returns true when the collected
                // responses should be applied and false when they should be discarded.
                finished = await Task.Run(() =>
                {
                    // Parameter download start.
                    IIsduResponse isduResponse = null;
                    if (blockParametrizationSupported)
                    {
                        isduResponse = IsduHandler.IssueRequest(ParamDownloadStartRequest);
                        if (!isduResponse.IsSuccess)
                        {
                            MessageBox.Show(string.Format(TextResources.startSystemCommandErrorMessageString, StandardSystemCommands.ParameterDownloadStart.ToString(), isduResponse.ErrorMessage), TextResources.errorString);
                            return false;
                        }
                    }

                    foreach (var isduRequest in isduRequests)
                    {
                        if (abortRequested)
                            break;

                        isduResponse = IsduHandler.IssueRequest(isduRequest);
                        if (isduResponse.IsRequestFinished)
                        {
                            isduResponses.Add(isduResponse);
                        }
                        else
                        {
                            MessageBox.Show(TextResources.communicationErrorString, TextResources.errorString);
                            return false;
                        }

                        ParametrizationStatusControl.Update(count++);
                    }

                    // Abort handling matches the block read: ParameterBreak and no apply with
                    // block parametrization, and the responses written before the abort are
                    // applied without it.
                    if (abortRequested)
                    {
                        if (blockParametrizationSupported)
                        {
                            isduResponse = IsduHandler.IssueRequest(ParamBreakRequest);
                            if (isduResponse.IsSuccess)
                            {
                                if (!isduResponse.IsSuccess)
                                {
                                    MessageBox.Show(string.Format(TextResources.isduNegativeResponseErrorMessageString, isduResponse.ErrorMessage), TextResources.errorString);
                                }
                            }
                            else
                            {
                                MessageBox.Show(string.Format(TextResources.abortFaileddString, isduResponse.ErrorMessage ?? string.Empty), TextResources.errorString);
                            }
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The end command chosen here must match the one named in the error text
                        // further down, which is why both use the same triggerDSOnDownloadEnd
                        // test.
                        if (blockParametrizationSupported)
                        {
                            // Parameter download end or store (Data storage).
                            isduResponse = IsduHandler.IssueRequest(triggerDSOnDownloadEnd ? ParamDownloadStoreRequest : ParamDownloadEndRequest);
                            if (!isduResponse.IsSuccess)
                            {
                                if (isduResponse.ErrorCode == InvalidParameterSetErrorCode && isduResponse.AdditionalErrorCode == InvalidParameterSetAdditionalCode)
                                {
                                    MessageBox.Show(TextResources.inconsistenParameterSetErrorDescriptionString, TextResources.inconsistenParameterSetErrorTitleString);
                                }
                                else
                                {
                                    // Names the command actually sent, either
                                    // ParameterDownloadStore or ParameterDownloadEnd, in the
                                    // generic error text.
                                    MessageBox.Show(string.Format(TextResources.startSystemCommandErrorMessageString, (triggerDSOnDownloadEnd ? StandardSystemCommands.ParameterDownloadStore : StandardSystemCommands.ParameterDownloadEnd).ToString(), isduResponse.ErrorMessage), TextResources.errorString);
                                }
                                return false;
                            }
                        }

                        return true;
                    }
                });

                // Write answers are applied like read answers, but stored as Write or WriteError
                // in the IODD.
                if (finished)
                {
                    foreach (var isduResponse in isduResponses)
                    {
                        // Set received data in IODD.
                        if (isduResponse.IsSuccess)
                        {
                            try
                            {
                                _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.Write, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                            }
                            catch (Exception ex)
                            {
                                MessageLogger.Instance.LogError($"An unhandled exception occurred while setting the ISDU data.{Environment.NewLine}The error message is: {ex}.");
                            }
                        }
                        else
                        {
                            // Same rule as the read path: both codes must be non-zero to store
                            // WriteError; otherwise the element shows the timeout text.
                            if (isduResponse.ErrorCode > 0 && isduResponse.AdditionalErrorCode > 0)
                            {
                                _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.WriteError, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                                (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.SetErrorMessage(GetIsduErrorMessage(isduResponse.ErrorCode, isduResponse.AdditionalErrorCode));
                            }
                            else
                            {
                                (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.SetErrorMessage(TextResources.timeoutedString);
                            }
                        }
                        (isduResponse as ControlTool.Shared.Classes.IsduResponse_t)?.ElementBase.UpdateValue();
                    }
                }
            }
            catch(Exception ex)
            {
                MessageLogger.Instance.LogError($"An unhandled exception occurred during the parametrization.{Environment.NewLine}The error message is: {ex}.");
            }
            finally
            {
                _menuStructureViewModel.Port.UIEnabled = true;
                _menuStructureViewModel.ParametrizationStatusVisible = false;
                ParametrizationStatusControl.ViewModel.Reset();
                ParametrizationStatusControl.AbortRequested -= abortHandler;
            }
        }

        /// <summary>
        /// Maps the combo position to a view state: 0 menu structure, 1 all parameters, 2 custom
        /// ISDU request. Any other index, such as -1 with no selection, leaves the state unchanged.
        /// </summary>
        private void ComboBoxParameterViewSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxParameterViewSettings.SelectedIndex == 0)
            {
                _menuStructureViewModel.ParameterViewState = MenuStructureViewModel_t.ParameterViewStates.MenuStructure;
            }
            else if (ComboBoxParameterViewSettings.SelectedIndex == 1)
            {
                _menuStructureViewModel.ParameterViewState = MenuStructureViewModel_t.ParameterViewStates.AllParameter;
            }
            else if (ComboBoxParameterViewSettings.SelectedIndex == 2)
            {
                _menuStructureViewModel.ParameterViewState = MenuStructureViewModel_t.ParameterViewStates.CustomIsduRequest;
            }
        }

        private void ButtonReadIsdu_Click(object sender, RoutedEventArgs e)
        {
            // The button sits in an item template, so its DataContext is the parameter element of
            // that row; for other data contexts the click does nothing.
            var dataContext = (sender as Button).DataContext;

            if (dataContext is ControlTool.Shared.ViewModels.ElementBase_t)
            {
                var elementBase = dataContext as ControlTool.Shared.ViewModels.ElementBase_t;

                // The factory builds the read request from the element, and HandleRequest sends it
                // and applies the answer.
                var isduRequest = ControlTool.Shared.Classes.RequestFactory.CreateReadRequest(elementBase);
                HandleRequest(isduRequest);
            }
        }

        private void ButtonWriteIsdu_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = (sender as Button).DataContext;

            if (dataContext is ControlTool.Shared.ViewModels.ElementBase_t)
            {
                var elementBase = dataContext as ControlTool.Shared.ViewModels.ElementBase_t;

                // Same as the read button, but builds a write request carrying the element's
                // value.
                var isduRequest = ControlTool.Shared.Classes.RequestFactory.CreateWriteRequest(elementBase);
                HandleRequest(isduRequest);
            }
        }

        /// <summary>
        /// Handles both the custom read and the custom write button, told apart by the button name.
        /// The answer panel first shows the request text, and the response is appended to the same
        /// document once it arrives.
        /// </summary>
        private async void ButtonCustomIsduRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var button = (Button)sender;

                var flowDocument = new System.Windows.Documents.FlowDocument();
                // Clears the previous exchange before the new document is built; the document
                // assigned a few lines below then replaces the old one.
                RichTextBoxisduAnswer.Document.Blocks.Clear();

                // Save order for further processing
                IIsduRequest isduRequest;
                // Only the button named exactly ButtonCustomIsduRead reads; any other button using
                // this handler sends a write with the data from the input field.
                if (button.Name.Equals("ButtonCustomIsduRead"))
                {
                    isduRequest = new ReadRequest_t(_menuStructureViewModel.GetIndex(), _menuStructureViewModel.GetSubindex());
                }
                else
                {
                    // GetData is taken from the view model, whose CustomIsduInputFormat is set by
                    // Selector_OnSelectionChanged.
                    isduRequest = new WriteRequest_t(_menuStructureViewModel.GetIndex(), _menuStructureViewModel.GetSubindex(), _menuStructureViewModel.GetData());
                }

                flowDocument.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(
                    isduRequest.ToString())));

                RichTextBoxisduAnswer.Document = flowDocument;

                if (isduRequest != null)
                {
                    // The request is issued before the panel is disabled, and the finally block
                    // re-enables it even when awaiting the response throws.
                    var result = IsduHandler.IssueRequestAsync(isduRequest);

                    // Disabled after the request is issued and re-enabled after the reply, also
                    // when an exception occurs.
                    _menuStructureViewModel.ParametrizationEnabled = false;

                    try
                    {
                        var response = await result;

                        // Appends the response text to the same document already shown, so the
                        // request stays visible above it.
                        DisplayCustomIsduResponse(response, ref flowDocument);
                    }
                    finally
                    {
                        _menuStructureViewModel.ParametrizationEnabled = true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, including building the request from the input, is shown as a dialog
                // instead of leaving the async void handler.
                MessageBox.Show(ex.Message, TextResources.unhandledExeptionString, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region ComboBoxEditable
        private void TextBoxInputValue_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Typing opens the drop-down so the suggestions are visible. Escape and Return are
            // excluded so the keys that close the list do not reopen it, and an empty list is
            // never opened.
            if (e.Key != System.Windows.Input.Key.Escape && e.Key != System.Windows.Input.Key.Return)
            {
                var comboBox = (ComboBox)sender;
                if (comboBox.Items.Count > 0)
                {
                    if (!comboBox.IsDropDownOpen)
                    {
                        comboBox.IsDropDownOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opening and closing the drop-down can select the whole editable text; putting the caret
        /// at the end lets the next keystroke append instead of replacing it.
        /// </summary>
        private void TextBoxInputValue_DropDownOpened(object sender, EventArgs e)
        {
            DeselectComboboxText((ComboBox)sender);
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            DeselectComboboxText((ComboBox)sender);
        }
        #endregion ComboBoxEditable

        /// <summary>
        /// Items that are not MenuViewModel_t, including null when the selection is cleared, are
        /// ignored.
        /// </summary>
        private void TreeViewMenuNavigation_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var menuViewModel = e.NewValue as MenuViewModel_t;
            if (menuViewModel != null)
            {
                _menuStructureViewModel.SelectedMenuChanged(menuViewModel);
                // The view model switches the parameter list first; the tree node is then expanded
                // so its submenus become visible.
                ExpandTreeNode(menuViewModel);

                // Select-all is a sticky mode, so the elements of the newly shown menu are
                // selected as well.
                if(_menuStructureViewModel.IsAllSelected)
                {
                    _menuStructureViewModel.SelectAllMenuElement();
                }
            }
        }

        /// <summary>
        /// Index 1 selects string input; every other index, including 0 and -1, falls back to byte
        /// array input.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var itemindex = ((ComboBox)sender).SelectedIndex;
            if (itemindex == 1)
            {
                _menuStructureViewModel.CustomIsduInputFormat = MenuStructureViewModel_t.CustomIsduInputFormats.String;
            }
            else
            {
                _menuStructureViewModel.CustomIsduInputFormat = MenuStructureViewModel_t.CustomIsduInputFormats.ByteArray;
            }
        }

        /// <summary>
        /// A null response adds nothing, so the panel keeps only the request text.
        /// </summary>
        private void DisplayCustomIsduResponse(IIsduResponse isduResponse, ref System.Windows.Documents.FlowDocument flowDocument)
        {
            if (isduResponse != null)
            {
                flowDocument.Blocks.Add(new System.Windows.Documents.Paragraph(new System.Windows.Documents.Run(
                    $"{TextResources.customIsduResultString} {Environment.NewLine}{isduResponse.ToString()}")));
            }
        }

        /// <summary>
        /// Prefers the error name defined in the device's IODD; if there is no IODD, no matching
        /// error or no name, the text comes from Utility.GetErrorDescription.
        /// </summary>
        private string GetIsduErrorMessage(byte errorCode, byte additionalCode)
        {
            if (_menuStructureViewModel.Iodd != null)
            {
                var errorType = _menuStructureViewModel.Iodd.GetError(errorCode, additionalCode);
                if (errorType != null && errorType.Name != null)
                {
                    return errorType.Name.Value;
                }
            }

            return Utility.GetErrorDescription(errorCode, additionalCode);
        }

        private void ExpandTreeNode(MenuViewModel_t menuToExpand)
        {
            // Returns null when the node's container is not generated, for example under a
            // collapsed parent; then nothing is expanded.
            var item = Utility.FindTreeViewItem<MenuViewModel_t>(TreeViewMenuNavigation, menuToExpand);
            if (item != null)
            {
                item.IsExpanded = true;
            }
        }

        /// <summary>
        /// Expands each top-level node with its whole subtree; top-level items without a generated
        /// container are skipped.
        /// </summary>
        private void MenuItemExpandAllMenu_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in TreeViewMenuNavigation.Items)
            {
                var treeViewItem = TreeViewMenuNavigation.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem != null)
                    treeViewItem.ExpandSubtree();
            }
        }

        /// <summary>
        /// Collapses from the leaves upward and then closes each top-level node itself.
        /// </summary>
        private void MenuItemCollapseAllMenu_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in TreeViewMenuNavigation.Items)
            {
                var treeViewItem = TreeViewMenuNavigation.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeViewItem != null)
                {
                    CollapseAll(treeViewItem);
                    treeViewItem.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Tab from a parameter combo box jumps to the row's read button, or to its write button
        /// when the read button is hidden or disabled. When neither can take focus the event is
        /// left unhandled and normal tab navigation applies.
        /// </summary>
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                var comboBox = sender as ComboBox;

                var grid = comboBox.Parent as Grid;

                // Relies on the row template in the XAML: the ninth child of the combo box's
                // parent grid must be the StackPanel holding the read button first and the write
                // button second. Reordering that template changes which control this picks.
                var stackPanel = grid.Children[8] as StackPanel;

                var readButton = stackPanel.Children[0];
                var writeButton = stackPanel.Children[1];

                if (readButton.IsVisible && readButton.IsEnabled)
                {
                    readButton.Focus();
                    e.Handled = true;
                }
                else if (writeButton.IsVisible && writeButton.IsEnabled)
                {
                    writeButton.Focus();
                    e.Handled = true;
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The switch point is 1024 device-independent units: an ActualWidth of 1023.5 gives
            // the stacked layout and 1024 the side-by-side one. It is re-evaluated on every size
            // change.
            if (this.ActualWidth < 1024)
            {
                SetCompactView();
            }
            else
            {
                SetExtendedView();
            }
        }

        /// <summary>
        /// Is used by Fixed Parameter to write the value with online Parametrization, when ComboBox SelectionChanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only fixed parameter elements write on selection; other data contexts fall through,
            // and dynamic parameters write in ComboBox_LostFocus instead.
            var parameterElement = (sender as ComboBox).DataContext as FixedParameterElement_t;
            if (parameterElement != null)
            {
                // Writes immediately only when online parametrization is on and the port is
                // operating; otherwise the selection just changes the element's value.
                if (_menuStructureViewModel.IsOnlineParametrization && _menuStructureViewModel.Port.IsOperating)
                {
                    var isduRequest = ControlTool.Shared.Classes.RequestFactory.CreateWriteRequest(parameterElement);
                    HandleRequest(isduRequest);
                }
            }
        }

        /// <summary>
        /// Is used by Dynamic Parameter to track when the user can start changing the preselected item in the ComboBox.
        /// </summary>
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            _editableElementGotFocus = true;
        }

        /// <summary>
        /// Is used by Dynamic Parameter to write the value with online Parametrization, when ComboBox LostFocus.
        /// </summary>
        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // write ends up true only if all of these hold: the combo box had focus, its
            // DataContext is a ParameterElement_t whose ValueState is Write, online
            // parametrization is on and the port is operating.
            ParameterElement_t parameterElement = null;
            var write = true;

            if (_editableElementGotFocus)
            {
                parameterElement = (sender as ComboBox).DataContext as ParameterElement_t;
                if (parameterElement != null)
                {
                    if (parameterElement.ValueState == ValueState.Write && _menuStructureViewModel.IsOnlineParametrization)
                    {
                        write = _menuStructureViewModel.Port.IsOperating;
                    }
                    else
                    {
                        write = false;
                    }
                }
                else
                {
                    write = false;
                }
            }
            else
            {
                write = false;
            }

            if(write)
            {
                var isduRequest = ControlTool.Shared.Classes.RequestFactory.CreateWriteRequest(parameterElement);
                HandleRequest(isduRequest);
            }

            // Cleared on every exit, so a later lost focus without a matching focus gain never
            // writes.
            _editableElementGotFocus = false;
        }

        /// <summary>
        /// Sends one ISDU request and applies its result to the IODD and the originating element.
        /// ParametrizationEnabled is false while the request is outstanding and is set back to true
        /// on every path that follows a response, including the exception path. With no IsduHandler
        /// nothing is sent.
        /// </summary>
        private async void HandleRequest(IIsduRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (IsduHandler != null)
            {
                ControlTool.Shared.Classes.IsduResponse_t isduResponse;
                try
                {
                    var result = IsduHandler.IssueRequestAsync(request);
                    // Disabled only after the request has been issued, so an exception from
                    // IssueRequestAsync is still caught and re-enables parametrization.
                    _menuStructureViewModel.ParametrizationEnabled = false;

                    // The cast assumes the handler returns IsduResponse_t; the ElementBase of that
                    // type is used further down.
                    isduResponse = (await result) as ControlTool.Shared.Classes.IsduResponse_t;
                }
                catch (Exception ex)
                {
                    _menuStructureViewModel.ParametrizationEnabled = true;
                    MessageBox.Show(ex.Message, TextResources.unhandledExeptionString, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (isduResponse.IsSuccess)
                {
                    // Set received data in IODD.
                    try
                    {
                        // Whether the answer is stored as Write or Read follows from the request's
                        // type, so the same path serves both buttons and the combo box writes.
                        _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, isduResponse.IsduRequest is ControlTool.Shared.Classes.WriteRequest_t ? IOLink.IODD.Types.IsduResponse.Write : IOLink.IODD.Types.IsduResponse.Read, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);

                        // Buttons with a completion message confirm a successful action with a
                        // dialog; other elements rely on their refreshed value.
                        if (request.OriginalElement is ControlTool.Shared.ViewModels.ButtonElement_t)
                        {
                            var buttonElement = request.OriginalElement as ControlTool.Shared.ViewModels.ButtonElement_t;
                            if (buttonElement.HasActionCompleteMessage)
                            {
                                MessageBox.Show(buttonElement.ActionCompleteMessage, TextResources.notificationString, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, TextResources.informationAlarm, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    // Check reason why the request is not successful.
                    if (isduResponse.RequestResult == ControlTool.SDK.Types.Result_t.SuccessResult)
                    {
                        // Here the request itself went through, so the failure is a negative ISDU
                        // response. For button elements the error text is shown as a dialog; for
                        // other elements the error is stored in the IODD and shown on the element
                        // and in the notification bar.
                        if (isduResponse.IsSuccess == false)
                        {
                            // Check if request is send from ButtonElement.
                            if (request.OriginalElement is ControlTool.Shared.ViewModels.ButtonElement_t)
                            {
                                MessageBox.Show(string.Format(TextResources.MenuStructureUserControl_HandleRequest_ErrorMessage0, GetIsduErrorMessage(isduResponse.ErrorCode, isduResponse.AdditionalErrorCode)), TextResources.errorString, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else
                            {
                                // Store the error code in the data.
                                _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, isduResponse.IsduRequest is ControlTool.Shared.Classes.WriteRequest_t ? IOLink.IODD.Types.IsduResponse.WriteError : IOLink.IODD.Types.IsduResponse.ReadError, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);

                                // Resolved through GetIsduErrorMessage, so an IODD-defined error
                                // name wins over the generic description.
                                var errorMessage = GetIsduErrorMessage(isduResponse.ErrorCode, isduResponse.AdditionalErrorCode);
                                isduResponse.ElementBase.SetErrorMessage(errorMessage);

                                NotificationControl.SetNotification(NotificationUserControl.NotificationType.Error, errorMessage);
                            }
                        }
                        else
                        {
                            // Result is SuccessResult, IsduResponse is true and ErrorCode and AdditionalErrorCode are unequal 0.
                            MessageBox.Show(TextResources.timeoutedString, TextResources.errorString, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        // The request did not complete as a service, so there are no ISDU codes to
                        // interpret; the service result becomes the dialog title.
                        MessageBox.Show(TextResources.masterRequestError, isduResponse.RequestResult.ServiceResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                // Runs after every response outcome, so the element shows the stored value or the
                // error message just set.
                isduResponse.ElementBase.UpdateValue();

                _menuStructureViewModel.ParametrizationEnabled = true;
            }
        }

        /// <summary>
        /// Puts the caret after the last character with nothing selected: for the text "12.5" that
        /// gives SelectionStart 4 and SelectionLength 0. Combo boxes that are not editable are left
        /// untouched.
        /// </summary>
        private void DeselectComboboxText(ComboBox comboBox)
        {
            // PART_EditableTextBox is the name WPF's ComboBox template uses for its editable text
            // box.
            var textbox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
            if (comboBox.IsEditable)
            {
                textbox.SelectionStart = comboBox.Text.Length;
                textbox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Recurses depth-first, so children are collapsed before their parent. Items whose
        /// container is not generated yield null and are skipped together with their subtree.
        /// </summary>
        private void CollapseAll(ItemsControl items)
        {
            foreach (var item in items.Items)
            {
                // get the TreeViewItem associated with the iterated "item"
                var treeViewItem = items.ItemContainerGenerator.ContainerFromItem(item) as ItemsControl;

                if (treeViewItem != null)
                {
                    CollapseAll(treeViewItem);
                }

                // Only tree items have IsExpanded; the tree view passed in at the top level is
                // recursed into but not collapsed itself.
                if (treeViewItem is TreeViewItem)
                    (treeViewItem as TreeViewItem).IsExpanded = false;
            }
        }

        /// <summary>
        /// Reads, one after another, the device values behind the IODD's conditional variables and
        /// then the process data condition, and writes each successful answer into the IODD. Failed
        /// reads and exceptions from SetIsduAnswer are skipped silently, so one bad variable does
        /// not stop the rest.
        /// </summary>
        private async void ReadConditionalParameters()
        {
            if (_menuStructureViewModel.Iodd != null)
            {
                var conditionalParameters = _menuStructureViewModel.Iodd.ConditionalVariables();

                // Read Variables used in menu conditions.
                foreach (var variable in conditionalParameters)
                {
                    // Each read is awaited before the next starts, so the conditional variables
                    // are queried strictly in the order the IODD returns them.
                    var readRequest = new ReadRequest_t(variable.Index);

                    var result = IsduHandler.IssueRequestAsync(readRequest);

                    var isduResponse = (await result) as ControlTool.Shared.Classes.IsduResponse_t;

                    // A failed read leaves that variable's previous value in the IODD.
                    if (isduResponse.IsSuccess)
                    {
                        try
                        {
                            // Set received answer in IODD.
                            _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.Read, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                        }
                        catch { }
                    }
                }

                // Read process data if given.
                if (_menuStructureViewModel.Iodd.VariableCollection.ProcessDataCondition != null)
                {
                    // Read only when the IODD defines a process data condition; it is handled
                    // after all conditional variables.
                    var readRequest = new ReadRequest_t(_menuStructureViewModel.Iodd.VariableCollection.ProcessDataCondition.Index);

                    var result = IsduHandler.IssueRequestAsync(readRequest);

                    var isduResponse = (await result) as ControlTool.Shared.Classes.IsduResponse_t;

                    if (isduResponse.IsSuccess)
                    {
                        try
                        {
                            // Set received answer in IODD.
                            _menuStructureViewModel.Iodd.SetIsduAnswer(isduResponse.IsduRequest.Index, (ushort)isduResponse.IsduRequest.Subindex, IOLink.IODD.Types.IsduResponse.Read, isduResponse.Data, (ushort)isduResponse.ErrorCode, (ushort)isduResponse.AdditionalErrorCode);
                        }
                        catch { }
                    }
                }
            }
        }
    }
}

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.Classes;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
  /// <summary>
  /// Interaction logic for ProcessDataUserControl.xaml
  /// </summary>
  public partial class ProcessDataUserControl : UserControl
  {
    /// <summary>
    /// Creates an instance of the control.
    /// The default c'tor, see InitializeComponent().
    /// </summary>
    public ProcessDataUserControl()
    {
      this.InitializeComponent();
    }

    #region Properties

    /// <summary>
    /// Gets or sets the port control.
    /// </summary>
    /// <value>
    /// The port control.
    /// </value>
    public PortBase_t PortControl
    {
      get
      {
        // Reading fails with a null reference until the view model is created, and returns null
        // until a port is set; every handler here depends on it.
        return ProcessDataViewModel.PortControl;
      }

      set
      {
        // The view model gets the port first, then the port becomes the DataContext, so the XAML
        // bindings resolve against the port and not the view model.
        ProcessDataViewModel.PortControl = value;
        DataContext = value;
      }
    } // End of the PortControl property.

    #endregion // End of the properties region.

    #region Implementation

    /// <summary>
    /// Deselects the text of the combo box.
    /// </summary>
    /// <param name="comboBox">The combo box.</param>
    private void DeselectComboboxText( ComboBox comboBox)
    {
      // The editable text box is taken from the control template by name; the template must be
      // applied, so this runs only from drop-down events when the box is already shown.
      TextBox textBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
      if (comboBox.IsEditable)
      {
        // Moving the caret to the end with zero length removes the selection WPF makes when the
        // drop-down opens or closes, so the next keystroke does not replace the whole value.
        textBox.SelectionStart = comboBox.Text.Length;
        textBox.SelectionLength = 0;
      }
    } // End of the DeselectComboboxText method.

    /// <summary>
    /// Resets the view model.
    /// </summary>
    public void ResetViewModel()
    {
      // The port control is handled inside the view model; this method only passes the request on.
      ProcessDataViewModel.Reset();
    } // End of the ResetViewModel method.

    #endregion // End of the implementation region.

    #region Members

    /// <summary>
    /// The process data control view model.
    /// </summary>
    public ViewModels.ProcessDataControlViewModel_t ProcessDataViewModel { get; } = new ViewModels.ProcessDataControlViewModel_t();

    #endregion // End of the members region.

    /// <summary>
    /// Handles the KeyUp event of the TextBoxInputValue control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
    private void TextBoxInputValue_KeyUp(object sender, KeyEventArgs e)
    {
      // Escape and Return are left alone so they can close or commit the drop-down instead of
      // reopening it.
      if (e.Key != Key.Escape && e.Key != Key.Return)
      {
        ComboBox control = (ComboBox)sender;

        // The list opens while typing only when there are items, so a free-text value never shows
        // an empty drop-down.
        if (control.Items.Count > 0 && !control.IsDropDownOpen)
        {
          control.IsDropDownOpen = true;
        }
      }
    }

    /// <summary>
    /// Handles the DropDownOpened event of the TextBoxInputValue control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void TextBoxInputValue_DropDownOpened(object sender, EventArgs e)
    {
      // The text is selected when the combo box is opened, this will
      // deselect the text (List View Index combo box is an example).
      DeselectComboboxText((ComboBox)sender);
    }

    /// <summary>
    /// Handles the DropDownClosed event of the ComboBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void ComboBox_DropDownClosed(object sender, EventArgs e)
    {
      DeselectComboboxText((ComboBox)sender);
    }

    /// <summary>
    /// Handles the Click event of the ButtonChangeProcessDataStructure control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private async void ButtonChangeProcessDataStructure_Click(object sender, RoutedEventArgs e)
    {
      object selectedItem = ComboBoxProcessDataStructure.SelectedItem;
      // Anything other than a ProcessDataStructure_t, including no selection, counts as nothing
      // selected.
      Classes.ProcessDataStructure_t selectedProcessDataStructure = selectedItem as Classes.ProcessDataStructure_t;

      if (selectedProcessDataStructure != null)
      {
        if (!selectedProcessDataStructure.IsActive)
        {
          try
          {
            // Only writes a layout that is not already active; an active selection is refused with
            // a warning and no request is sent.
            IIsduResponse requestResult = await PortControl.IsduHandler.IssueRequestAsync(new WriteRequest_t(
              selectedProcessDataStructure.Index,
              selectedProcessDataStructure.Subindex,
              selectedProcessDataStructure.Data));

            // A request can return without finishing; then only an IsduResponse_t carries a
            // message to show, and any other response type is dropped silently.
            if (requestResult.IsRequestFinished)
            {
              if (requestResult.IsSuccess)
              {
                // On success the written data is recorded in the IODD model as a positive response,
                // so the model follows the new layout without a read-back.
                PortControl.IoddModel.SetIsduAnswer(requestResult.IsduRequest.Index, (ushort)requestResult.IsduRequest.Subindex,
                  IOLink.IODD.Types.IsduResponse.PositiveResponse, selectedProcessDataStructure.Data,
                  (ushort)requestResult.ErrorCode, (ushort)requestResult.AdditionalErrorCode);
              }
              else
              {
                // The error code and additional code are printed as adjacent hex digits with no
                // separator or padding.
                MessageBox.Show(string.Format("Setting the process data structure: {0} failed with the error: 0x{1:X}{2:X} ({3}).",
                  selectedProcessDataStructure.Name, requestResult.ErrorCode, requestResult.AdditionalErrorCode, requestResult.ErrorMessage), "Error");

                MessageLogger.Instance.LogError(String.Format("Writing the parameter in index: 0x{0:X}, subindex: 0x{1:X} with the data: {2} failed with the error code: 0x{3:X} ",
                  selectedProcessDataStructure.Index, selectedProcessDataStructure.Subindex, Utility.ByteArrayToString(selectedProcessDataStructure.Data), requestResult.ErrorCode) +
                    String.Format("and additional code: 0x{0:X}, error message: {1}.", requestResult.AdditionalErrorCode, requestResult.ErrorMessage));
              }
            }
            else
            {
              IsduResponse_t isduResult = requestResult as IsduResponse_t;
              if (isduResult != null)
              {
                MessageBox.Show("Setting the process data structure failed with the message: " + isduResult.ErrorMessage + ".", isduResult.RequestResult.ServiceResult.ToString());
              }
            } // End of the result processing if else.
          } // End of the try block.
          catch (Exception exc)
          {
            // The user sees only the message, while the log holds the full exception with its
            // stack trace.
            MessageBox.Show("Not handled exception occurred while changing the process data structure." + Environment.NewLine + "The error message is: " + exc.Message + ".", "Error");

            MessageLogger.Instance.LogError(String.Format("Not handled exception occurred while changing the process data structure.{0}The error message is: {1}.", Environment.NewLine, exc));
          } // End of the catch block.
        }
        else
        {
          MessageBox.Show("The selected process data structure is currently active.", "Warning");
        }
      }
      else
      {
        MessageBox.Show("Select the process data structure to set...", "Warning");
      }
    } // End of the ButtonChangeProcessDataStructure_Click method.

    // Combo-box used in the process-data structure
    // is also AddComplexObjectControl. Which means
    // that it requires, in some cases, to propagate
    // the data after the selection has changed.
    #region AddComplexObjectControl

    /// <summary>
    /// The got focus combo box value, passed the value is updated using
    /// the SelectionChangedEvent so that the LostFocus event properly
    /// updates the process data in the structure.
    /// </summary>
    private string _gotFocusValue;

    /// <summary>
    /// Handles the GotFocus event of the ComboBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
    {
      // The only field shared by every editable combo box; a later GotFocus overwrites it before
      // the earlier box's LostFocus can be compared.
      _gotFocusValue = (sender as ComboBox).Text;
    }

    /// <summary>
    /// Handles the LostFocus event of the ComboBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
    {
      ComboBox box = sender as ComboBox;
      if (box != null)
      {
        string varValueString = box.Text;
        // Output data is rebuilt only when the text differs from the text captured in GotFocus, so
        // merely tabbing through a cell sends nothing.
        if (!varValueString.Equals(_gotFocusValue))
        {
          ParameterElement_t parameter = box.DataContext as ParameterElement_t;
          if (parameter != null)
          {
            // A member of a record has a root; the whole root record is serialised so the output
            // always spans the full layout and not just this element.
            if (parameter.HasRoot)
            {
              // This only stores the bytes on the port; the device gets them only when Set or
              // Invalidate is pressed.
              PortControl.ProcessDataOutput = parameter.Root.GetData();
            }
            else
            {
              PortControl.ProcessDataOutput = parameter.GetData();
            }
          } // End of the 'parameter != null' condition.
        }
      } // End of the 'box != null' condition.
    } // End of the ComboBox_LostFocus method.

    /// <summary>
    /// Handles the SelectionChanged event of the ComboBox control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ComboBox box = sender as ComboBox;
      if (box != null)
      {
        ParameterElement_t parameter = box.DataContext as ParameterElement_t;
        if (parameter != null)
        {
          if (parameter.HasRoot)
          {
            // Unlike LostFocus, a selection change rebuilds the output at once with no compare
            // against the focus text, because the plain combo box has no editable text.
            PortControl.ProcessDataOutput = parameter.Root.GetData();
          }
          else
          {
            PortControl.ProcessDataOutput = parameter.GetData();
          }
        } // End of the 'parameter != null' condition.
      } // End of the 'box != null' condition.
    } // End of the ComboBox_SelectionChanged method.

    #endregion // End of the AddComplexObjectControl region.

    /// <summary>
    /// Handles the Click event of the ButtonSetProcessDataOutput control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private async void ButtonSetProcessDataOutput_Click(object sender, RoutedEventArgs e)
    {
      if (PortControl.ProcessDataOutput != null)
      {
        if (PortControl.MasterConnection.SetProcessDataOutputEnabled)
        {
          // The device's declared output length must equal the serialised data length, or the
          // master is not called at all.
          if (PortControl.ProcessDataOutputLength == PortControl.ProcessDataOutput.Length)
          {
            // UI is disabled for the whole service call and re-enabled in finally, so it comes
            // back even when the call throws.
            PortControl.UIEnabled = false;

            try
            {
              // The blocking call runs on a pool thread to keep the UI responsive; the final true
              // marks the output as valid.
              Result_t result = await Task.Run(() =>
                PortControl.MasterConnection.CommunicationInterface.SetProcessDataOutput(PortControl.PortNumber, PortControl.ProcessDataOutput, true));

              // Comparison is with the shared success instance; any other result, including
              // another success-like value, is shown as a failure.
              if (result != Result_t.SuccessResult)
              {
                MessageBox.Show("The 'SetProcessDataOutput' service failed with the error message: " + result.ErrorMessage + ".", result.ServiceResult.ToString());
              }
            } // End of the try block.
            catch (Exception exc)
            {
              MessageLogger.Instance.LogError(String.Format("Setting the process data output resulted in an exception, the error message is: {0}.", exc));
              MessageBox.Show("Setting the process data output resulted in an exception, the error message is: " + exc.Message + ". For details check the application log.", "Error");
            } // End of the catch block.
            finally
            {
              PortControl.UIEnabled = true;
            }
          }
          else
          {
            MessageBox.Show(String.Format("The set data length: {0}byte does not corresponds to the process data output length: ", PortControl.ProcessDataOutput.Length) +
              String.Format("{0}byte specified by the Device.", PortControl.ProcessDataOutputLength), "Error");
          } // End of the PortControl.ProcessDataOutputLength == PortControl.ProcessDataOutput.Length if else.
        }
        else
        {
          MessageBox.Show("The 'SetProcessDataOutput' service is not supported by the Master / communication interface.", "Error");
        } // End of the PortControl.MasterConnection.SetProcessDataOutputEnabled if else.
      }
      else
      {
        MessageBox.Show("The process data output data is not specified.", "Error");
      } // End of the PortControl.ProcessDataOutput != null if else.
    } // End of the ButtonSetProcessDataOutput_Click method.

    /// <summary>
    /// Handles the Click event of the ButtonInvalidateProcessDataOutput control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private async void ButtonInvalidateProcessDataOutput_Click(object sender, RoutedEventArgs e)
    {
      if (PortControl.ProcessDataOutput != null)
      {
        if (PortControl.MasterConnection.SetProcessDataOutputEnabled)
        {
          if (PortControl.ProcessDataOutputLength == PortControl.ProcessDataOutput.Length)
          {
            PortControl.UIEnabled = false;

            try
            {
              // Same call as Set, but false sends the same bytes marked as invalid; every check
              // before it must match Set.
              Result_t result = await Task.Run(() =>
                PortControl.MasterConnection.CommunicationInterface.SetProcessDataOutput(PortControl.PortNumber, PortControl.ProcessDataOutput, false));

              if (result != Result_t.SuccessResult)
              {
                MessageBox.Show("The 'SetProcessDataOutput' service failed with the error message: " + result.ErrorMessage + ".", result.ServiceResult.ToString());
              }
            } // End of the try block.
            catch (Exception exc)
            {
              MessageLogger.Instance.LogError(String.Format("Invalidating the process data output resulted in an exception, the error message is: {0}.", exc));
              MessageBox.Show("Invalidating the process data output resulted in an exception, the error message is: " + exc.Message + ". For details check the application log.", "Error");
            } // End of the catch block.
            finally
            {
              PortControl.UIEnabled = true;
            }
          }
          else
          {
            MessageBox.Show(String.Format("The set data length: {0}byte does not corresponds to the process data output length: ", PortControl.ProcessDataOutput.Length) +
              String.Format("{0}byte specified by the Device.", PortControl.ProcessDataOutputLength), "Error");
          } // End of the PortControl.ProcessDataOutputLength == PortControl.ProcessDataOutput.Length if else.
        }
        else
        {
          MessageBox.Show("The 'SetProcessDataOutput' service is not supported by the Master / communication interface.", "Error");
        } // End of the PortControl.MasterConnection.SetProcessDataOutputEnabled if else.
      }
      else
      {
        MessageBox.Show("The process data output data is not specified.", "Error");
      } // End of the PortControl.ProcessDataOutput != null if else.
    } // End of the ButtonInvalidateProcessDataOutput_Click method.
  } // End of the ProcessDataUserControl class.
} // End of the SolvoTra.IO_Link_Control_Tool.User_Controls namespace.

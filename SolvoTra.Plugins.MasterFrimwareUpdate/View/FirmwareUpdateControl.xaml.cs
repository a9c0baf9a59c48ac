/*
 * Code-behind for the firmware update view. The open button lets the user pick a hex file, parses
 * it into the view model's HexParser, reports size, validity, revision and type in Messages, and
 * enables the update only for a valid image. The update button converts that image with
 * HexImageConverter, prefixes four bytes and sends the packet through CommunicationInterface on a
 * worker thread, with the UI disabled while it runs. The close button raises OnClose, which
 * FWUpdatePlugin relays to the host; all user-visible state lives in the view model bound as
 * DataContext.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.Common.FirmwareDownload;
using System.IO;
using SolvoTra.Plugins.MasterFrimwareUpdate.ViewModels;

namespace SolvoTra.Plugins.MasterFrimwareUpdate.View
{
  /// <summary>
  /// Interaction logic for FirmwareUpdateControl.xaml
  /// </summary>
  public partial class FirmwareUpdateControl : UserControl
  {

    #region Fields
    #endregion

    #region Properties

    /// <summary>
    /// Null until the plugin forwards the host's interface; StartUpdate checks for that before
    /// doing anything else.
    /// </summary>
    public IUnifiedCommunication CommunicationInterface { get; set;}

    internal FirmwareUpdateControlViewModel_t FirmwareUpdateControlViewModel { get; } = new FirmwareUpdateControlViewModel_t();

    #endregion

    #region Events
    #endregion

    #region Constructor

    public FirmwareUpdateControl()
    {
      InitializeComponent();
      // Set after InitializeComponent so the bindings declared in the XAML resolve against this
      // single view model instance.
      DataContext = FirmwareUpdateControlViewModel;
    }

    #endregion

    #region Methods

    public event EventHandler OnClose;

    private void OpenFirmwareImage()
    {
      #region Preparation
      // Clearing messages and disabling update first means a cancelled dialog, a missing file or a
      // failed parse all leave the update button off.
      FirmwareUpdateControlViewModel.Messages.Clear();
      FirmwareUpdateControlViewModel.IsUpdateEnabled = false;
      #endregion
     
      // A fresh, unparsed HexParser replaces the previous image before the dialog opens, so
      // cancelling the dialog discards the earlier image instead of keeping it.
      FirmwareUpdateControlViewModel.FirmwareImage = new HexParser();

      var ofd = new OpenFileDialog
      {
        Filter = "hex files (*.hex)|*.hex|All files (*.*)|*.*",
        FilterIndex = 1,
        RestoreDirectory = true
      };

      // ShowDialog returns a nullable bool, and null counts as cancelled.
      if (ofd.ShowDialog() ?? false)
      {
        // A selected path that does not exist is ignored without any message.
        if (File.Exists(ofd.FileName))
        {
          StreamReader sr = null;
          try
          {
            sr = new StreamReader(ofd.FileName);
            FirmwareUpdateControlViewModel.FirmwareImage.ParseHexFile(sr, false);
          }
          catch (Exception ex)
          {
            // Nulling the image makes the report block below skip and makes StartUpdate refuse,
            // while IsUpdateEnabled stays false from the preparation step.
            FirmwareUpdateControlViewModel.FirmwareImage = null;

            FirmwareUpdateControlViewModel.Messages.Add(ex.Message);
            FirmwareUpdateControlViewModel.Messages.Add("Can't open file or invalid firmware.");
          }
          finally
          {
            if (sr != null)
            {
              // The reader is closed whether parsing succeeded or threw.
              sr.Close();
            }
          }

          if (FirmwareUpdateControlViewModel.FirmwareImage != null)
          {
            FirmwareUpdateControlViewModel.Messages.Add("File opened.");
            FirmwareUpdateControlViewModel.Messages.Add("Length: " + FirmwareUpdateControlViewModel.FirmwareImage.Size + " bytes");
            FirmwareUpdateControlViewModel.Messages.Add("HEX validity: " + (FirmwareUpdateControlViewModel.FirmwareImage.Valid ? "valid" : "invalid"));
            // Four firmware types report FirmwareRevision, E_UNKNOWN prints a fixed text, and
            // every other type reports FirmwareMasterRevision.
            if (FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType == HexParser.E_FIRMWARETYPE_t.E_DEVICETESTER ||
                FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType == HexParser.E_FIRMWARETYPE_t.E_EMCTESTER ||
                FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType == HexParser.E_FIRMWARETYPE_t.E_FREESCALE4PMASTER ||
                FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType == HexParser.E_FIRMWARETYPE_t.E_ARROWCHIP)
            {
              FirmwareUpdateControlViewModel.Messages.Add("Firmware revision: " + FirmwareUpdateControlViewModel.FirmwareImage.FirmwareRevision);
            }
            else if (FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType == HexParser.E_FIRMWARETYPE_t.E_UNKNOWN)
            {
              FirmwareUpdateControlViewModel.Messages.Add("Firmware revision: unknown");
            }
            else
            {
              FirmwareUpdateControlViewModel.Messages.Add("Firmware revision: " + FirmwareUpdateControlViewModel.FirmwareImage.FirmwareMasterRevision);
            }

            string firmwareType;
            // Maps each listed type to its display name; E_UNKNOWN and any unlisted value fall
            // through to Not recognized.
            switch (FirmwareUpdateControlViewModel.FirmwareImage.FirmwareType)
            {
              case HexParser.E_FIRMWARETYPE_t.E_DEVICETESTER:
                firmwareType = "Device-Tester";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_IOL1PMASTER:
                firmwareType = "IO-Link 1 port Master";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_IOL4PMASTER:
                firmwareType = "MAXIM MAXREFDES79 IO-Link 4 port Master";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_EMCTESTER:
                firmwareType = "SolvoTra GmbH EMC Tester";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_FREESCALE4PMASTER:
                firmwareType = "Freescale 4 port IO-Link Master";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_TEC4PMASTERMODULE_LTPHY:
                firmwareType = "TEC 4 port Master module with LT2874 PHY";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_MAXREFDES145P1:
                firmwareType = "MAXREFDES145 P1";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_DIAGTOOL:
                firmwareType = "SolvoTra IO-Link Diagnosis Tool";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_XNUCLEOMASTER:
                firmwareType = "ST X-Nucleo 4 port Demo Master";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_IOLINKBONE:
                firmwareType = "IO-Link Tablet Master";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_4PMLTCMICA:
                firmwareType = "4 port Master LTC MICA";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_ARROWCHIP:
                firmwareType = "Arrow IO-Link Master chip";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_TEC1PMASTERMODULE:
                firmwareType = "SolvoTra 1 port Master module";
                break;

              case HexParser.E_FIRMWARETYPE_t.E_STIDP004:
                firmwareType = "ST Steval-IDP004 4 port Master";
                break;

              default:
                firmwareType = "Not recognized";
                break;
            }

            FirmwareUpdateControlViewModel.Messages.Add("Firmware type: " + firmwareType);

            // Valid alone decides IsUpdateEnabled; the firmware type does not affect it.
            if (FirmwareUpdateControlViewModel.FirmwareImage.Valid)
            {
              FirmwareUpdateControlViewModel.Messages.Add("HEX file is valid, you can start to write it to the device.");
              FirmwareUpdateControlViewModel.IsUpdateEnabled = true;
            }
            else
            {
              FirmwareUpdateControlViewModel.Messages.Add("HEX file is invalid, you can't write it to the device.");
              FirmwareUpdateControlViewModel.IsUpdateEnabled = false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Declared async void so the click handler can call it directly; exceptions thrown inside the
    /// try, including those from the awaited transfer, are caught there. The three checks run in
    /// order, and each one stops with a message box before any UI state changes.
    /// </summary>
    private async void StartUpdate()
    {
      if (CommunicationInterface == null)
      {
        MessageBox.Show("The communication interface was not correctly set, can't perform the update.", "Error");
        return;
      }

      if (!CommunicationInterface.IsConnected)
      {
        MessageBox.Show("The Master is not connected, please connect first to perform the update.", "Error");
        return;
      }

      // A null image comes from a failed parse, and Valid carries the parser's own verdict.
      if (FirmwareUpdateControlViewModel.FirmwareImage != null && FirmwareUpdateControlViewModel.FirmwareImage.Valid)
      {
        try
        {
          var firmwareData = Models.HexImageConverter.Convert(FirmwareUpdateControlViewModel.FirmwareImage);
          // The packet is the converted image shifted by four bytes: an image with no rows
          // converts to 10 bytes and goes out as 14, starting FF FF 00 00.
          var binaryData = new byte[firmwareData.Length + 4];

          // prepend 2 command bytes and 2 dummy bytes
          binaryData[0] = 0xFF;
          binaryData[1] = 0xFF;
          binaryData[2] = 0x00;
          binaryData[3] = 0x00;

          Array.Copy(firmwareData, 0, binaryData, 4, firmwareData.Length);
          
          // Both flags are set before the transfer so bound controls stay locked for its whole
          // duration, and the finally below restores them whatever the outcome.
          FirmwareUpdateControlViewModel.UIEnabled = false;
          FirmwareUpdateControlViewModel.UpdateIsInProgress = true;
          // Task.Run keeps the blocking TransferData call off the UI thread; the code after await
          // resumes on the UI thread's synchronization context, so the message boxes and view
          // model updates run there.
          var result = await Task.Run(() =>
          {
            byte[] dummy;
            // The device's reply bytes are discarded; only the returned Result_t is used.
            return CommunicationInterface.TransferData(binaryData, out dummy);
          });

          if (result == ControlTool.SDK.Types.Result_t.SuccessResult)
          {
            MessageBox.Show("The firmware update succeeded.", "Information");
          }
          else
          {
            // The dialog title is the ServiceResult value and the body carries ErrorMessage.
            MessageBox.Show("The firmware update procedure failed with the error message: " + result.ErrorMessage + ".", result.ServiceResult.ToString());
          }
        }
        catch (Exception ex)
        {
          // Formatting ex directly uses its ToString, which includes the exception type and stack
          // trace, not only the message.
          MessageBox.Show(string.Format("Not handled exception occurred while performing the firmware update, the error message is {0}.", ex), "Error");
        }
        finally
        {
          // Runs after success, failure or an exception, so the UI does not stay locked after any
          // of them.
          FirmwareUpdateControlViewModel.UpdateIsInProgress = false;
          FirmwareUpdateControlViewModel.UIEnabled = true;
        }
      }
      else
      {
        MessageBox.Show("The selected firmware image is invalid, can't perform the update.", "Error");
      }
    }


    #region DoNotTouch
    /// <summary>
    /// Handles the Click event of the ButtonOpen control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ButtonOpen_Click(object sender, RoutedEventArgs e)
    {
      OpenFirmwareImage();
    }

    /// <summary>
    /// Handles the Click event of the ButtonUpdate control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
    {
      StartUpdate();
    }

    /// <summary>
    /// Handles the Click event of the ButtonClose control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void ButtonClose_Click(object sender, RoutedEventArgs e)
    {
      // Forwards the button's sender and arguments; FWUpdatePlugin subscribes to this event and
      // raises its own OnClose.
      OnClose?.Invoke(sender, e);
    }
    #endregion

    #endregion
  }
}

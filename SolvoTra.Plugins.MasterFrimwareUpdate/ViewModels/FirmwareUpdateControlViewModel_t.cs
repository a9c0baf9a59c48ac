/*
 * Holds the bindable state of the firmware update view. Each bool property raises
 * OnPropertyChanged only when the new value differs, so repeated assignments cause no extra
 * notifications, and Messages notifies bound lists through ObservableCollection itself.
 * FirmwareImage is a plain auto-property with no change notification, so the view learns of a new
 * image only through the flags and messages the control sets alongside it.
 */
using System.Collections.ObjectModel;
using SolvoTra.Common.FirmwareDownload;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.Plugins.MasterFrimwareUpdate.ViewModels
{
  internal class FirmwareUpdateControlViewModel_t : ViewModelBase_t
  {
    #region Fields

    private bool _isUpdateEnabled;
    /// <summary>
    /// UIEnabled starts true so the view is usable before any update runs, while the other flags
    /// start false, keeping update disabled until a valid file is opened.
    /// </summary>
    private bool _uiEnabled = true;
    private bool _fastTelegramTransfer;
    private bool _updateIsInProgress;

    #endregion

    #region Properties

    /// <summary>
    /// Getter-only: the same collection instance is kept and only its contents change, so bindings
    /// to it stay attached.
    /// </summary>
    public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();
    public HexParser FirmwareImage { get; set; }

    public bool IsUpdateEnabled
    {
      get { return _isUpdateEnabled; }

      set
      {
        if (_isUpdateEnabled != value)
        {
          _isUpdateEnabled = value;
          OnPropertyChanged(nameof(IsUpdateEnabled));
        }
      }
    }

    public bool UIEnabled
    {
      get { return _uiEnabled; }

      set
      {
        if (_uiEnabled != value)
        {
          _uiEnabled = value;
          OnPropertyChanged(nameof(UIEnabled));
        }
      }
    }

    public bool UpdateIsInProgress
    {
      get { return _updateIsInProgress; }

      set
      {
        if (_updateIsInProgress != value)
        {
          _updateIsInProgress = value;
          OnPropertyChanged(nameof(UpdateIsInProgress));
        }
      }
    }

    public bool FastTelegramTransfer
    {
      get { return _fastTelegramTransfer; }

      set
      {
        if (_fastTelegramTransfer != value)
        {
          _fastTelegramTransfer = value;
          OnPropertyChanged(nameof(FastTelegramTransfer));
        }
      }
    }

    #endregion
  }


  
}

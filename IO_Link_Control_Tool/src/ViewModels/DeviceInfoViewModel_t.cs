/*
 * Holds the displayed details of one selected IO-Link device description, its chosen variant and
 * its connection, and announces changes through ViewModelBase_t for data binding. SetDeviceInfo
 * passes the values of a selection event into the IoddModel, DeviceVariant, image and Connection
 * setters, and Reset clears them again. The IoddModel setter copies capability flags into backing
 * fields, rebuilds the profile, event and error collections and announces the read-only properties
 * derived from the model. Most text properties are computed from _ioddModel and _deviceVariant on
 * each read, so the view sees a new value only when a setter names it. Wires are rebuilt from the
 * DeviceVariant and Connection setters and need both a model and a connection.
 */
namespace SolvoTra.IO_Link_Control_Tool.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;

    using SolvoTra.ControlTool.Shared.ViewModels;
    using SolvoTra.IO_Link_Control_Tool.Classes;
    using SolvoTra.IO_Link_Control_Tool.Resources;
    using SolvoTra.IOLink.IODD.Types;

    [Serializable]
    public sealed class DeviceInfoViewModel_t : ViewModelBase_t
    {
        /// <summary>
        /// Raises a notification only when the value actually changes, unlike most setters here,
        /// which notify on every assignment.
        /// </summary>
        public bool IsPortWorking
        {
            get => _portWorking;
            set
            {
                if (value != _portWorking)
                {
                    _portWorking = value;
                    OnPropertyChanged(nameof(IsPortWorking));
                }
            }
        }

        /// <summary>
        /// Assigning a model or null always refreshes everything derived from it: flags are copied
        /// into fields, three collections are rebuilt and the computed properties are announced. It
        /// neither rebuilds Wires nor announces the variant-dependent texts such as DeviceName; the
        /// DeviceVariant setter handles those.
        /// </summary>
        public IOLinkDeviceDescriptionBase_t IoddModel
        {
            get { return _ioddModel; }
            set
            {
                _ioddModel = value;

                if (_ioddModel != null)
                {
                    DataStorage = _ioddModel.DeviceBasicInfo.DataStorageSupported;
                    BlockParameter = _ioddModel.DeviceBasicInfo.BlockParameter;
                    IsduSupported = _ioddModel.DeviceBasicInfo.IsduSupported;

                    // The basic-info type decides the connection kind, and a wireless device is
                    // shown without SIO support.
                    if (_ioddModel.DeviceBasicInfo is DeviceBasicInfo_t deviceBasicInfo)
                    {
                        IsWiredConnection = true;
                        SioSupported = deviceBasicInfo.SioSupported;
                    }
                    else if (_ioddModel.DeviceBasicInfo is DeviceBasicInfoWireless_t)
                    {
                        IsWiredConnection = false;
                        SioSupported = false;
                    }

                    // Blob and firmware support come from the profile id list: the ids 48 and 49
                    // set the two flags, and without Features both are false.
                    if (_ioddModel.Features != null)
                    {
                        BlobSupported = _ioddModel.Features.ProfileCharacteristic.Contains((ushort)48);
                        FirmwareSupported = _ioddModel.Features.ProfileCharacteristic.Contains((ushort)49);
                    }
                    else
                    {
                        BlobSupported = false;
                        FirmwareSupported = false;
                    }
                }
                else
                {
                    // With no model, the six capability flags fall back to false;
                    // IsWiredConnection keeps its last value.
                    SioSupported = false;
                    DataStorage = false;
                    BlockParameter = false;
                    IsduSupported = false;
                    BlobSupported = false;
                    FirmwareSupported = false;
                }

                // These run after _ioddModel is assigned because each helper reads IoddModel; with
                // a null model they leave their collections empty.
                SetProfiles();
                InitializeSupportedEvents();
                InitializeSupportedErrors();

                // These properties have no backing field and are computed from _ioddModel on read,
                // so the view re-reads them only when they are named here.
                OnPropertyChanged(nameof(ReleaseDate));
                OnPropertyChanged(nameof(DocumentVersion));
                OnPropertyChanged(nameof(CopyRight));
                OnPropertyChanged(nameof(IOLinkRevision));
                OnPropertyChanged(nameof(Bitrate));
                OnPropertyChanged(nameof(VendorUrl));
                OnPropertyChanged(nameof(IsABridge));
                OnPropertyChanged(nameof(IsBridgeLayerDefined));
                OnPropertyChanged(nameof(DoubleSlot));
                OnPropertyChanged(nameof(DataStorageAccessLock));
                OnPropertyChanged(nameof(ParameterAccessLock));
                OnPropertyChanged(nameof(LocalParametrizationAccessLock));
                OnPropertyChanged(nameof(LocalUserInterfaceAccessLock));
                OnPropertyChanged(nameof(OperateOdLength));
                OnPropertyChanged(nameof(PreoperateOdLength));
                OnPropertyChanged(nameof(CompatibleWith));
                OnPropertyChanged(nameof(DeviceIODDFile));
                OnPropertyChanged(nameof(BridgeIODDFile));
                OnPropertyChanged(nameof(MergerToolVendorName));
                OnPropertyChanged(nameof(MergerToolName));
                OnPropertyChanged(nameof(MergerToolVersion));
            }
        }

        /// <summary>
        /// DeviceName, DeviceId and the other texts listed here need both a variant and a model,
        /// yet only this setter announces them, so the variant has to be set after the model (as
        /// SetDeviceInfo does) for them to show new values.
        /// </summary>
        public DeviceVariant_t DeviceVariant
        {
            get { return _deviceVariant; }
            set
            {
                _deviceVariant = value;

                OnPropertyChanged(nameof(DeviceName));
                OnPropertyChanged(nameof(ProductName));
                OnPropertyChanged(nameof(MinCycleTime));
                OnPropertyChanged(nameof(ProcessDataInLength));
                OnPropertyChanged(nameof(ProcessDataOutLength));
                OnPropertyChanged(nameof(VendorName));
                OnPropertyChanged(nameof(VendorId));
                OnPropertyChanged(nameof(DeviceId));

                // SetupWires checks IoddModel and Connection, not the variant; calling it here
                // picks up a model assigned since the last Connection change.
                SetupWires();
            }
        }

        public bool IsWiredConnection
        {
            get { return _isWiredConnection; }
            set
            {
                if (value != _isWiredConnection)
                {
                    _isWiredConnection = value;
                    OnPropertyChanged(nameof(IsWiredConnection));
                }
            }
        }

        /// <summary>
        /// Like most computed texts here, returns an empty string instead of reading through a
        /// missing model.
        /// </summary>
        public string CopyRight
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                return _ioddModel.DocumentInfo.CopyRight;
            }
        }

        /// <summary>
        /// Requires both fields even though only the variant's name is read, so it stays empty
        /// until a model is set as well.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return _deviceVariant.Name.Value;
            }
        }

        /// <summary>
        /// Shows the id in decimal and unpadded hexadecimal, read from the model's identity rather
        /// than the variant; an id of 255 becomes "255 (0xFF)".
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return $"{_ioddModel.DeviceIdentity.DeviceId.ToString()} (0x{_ioddModel.DeviceIdentity.DeviceId.ToString("X")})";
            }
        }

        public string VendorName
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return _ioddModel.DeviceIdentity.VendorName;
            }
        }

        /// <summary>
        /// Both the model and its optional URL element may be absent, and either case yields an
        /// empty string.
        /// </summary>
        public string VendorUrl
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                if (_ioddModel.DeviceIdentity.VendorUrl == null)
                    return string.Empty;

                return _ioddModel.DeviceIdentity.VendorUrl.Value;
            }
        }

        /// <summary>
        /// The hexadecimal part is padded to four digits: a vendor id of 26 gives "26 (0x001A)".
        /// </summary>
        public string VendorId
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return $"{_ioddModel.DeviceIdentity.VendorId.ToString()} (0x{_ioddModel.DeviceIdentity.VendorId.ToString("X4")})";
            }
        }

        /// <summary>
        /// Needs only a variant; the text is the variant's ProductId.
        /// </summary>
        public string ProductName
        {
            get
            {
                if (_deviceVariant == null)
                    return string.Empty;

                return _deviceVariant.ProductId;
            }
        }

        public string ReleaseDate
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                return _ioddModel.DocumentInfo.ReleaseDateToString();
            }
        }

        public string DocumentVersion
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                return _ioddModel.DocumentInfo.Version;
            }
        }

        /// <summary>
        /// Any revision other than IODD_V11 is shown as "V1.0".
        /// </summary>
        public string IOLinkRevision
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                if (_ioddModel.GenericCommNetworkProfile.IoLinkRevision == IODDVersion.IODD_V11)
                {
                    return "V1.1";
                }

                return "V1.0";
            }
        }

        /// <summary>
        /// Wireless profiles show an empty string. The wired profile is cast to
        /// CommNetworkProfile_t, and any bitrate other than COM1 or COM2 is labelled COM3.
        /// </summary>
        public string Bitrate
        {
            get
            {
                if (_ioddModel == null || _ioddModel.GenericCommNetworkProfile is WirelessCommNetworkProfile_t)
                    return string.Empty;

                var profile = (CommNetworkProfile_t)_ioddModel.GenericCommNetworkProfile;
                if (profile.TransportLayers.PhysicalLayer.Bitrate == SolvoTra.IOLink.IODD.Types.Bitrate.COM1)
                {
                    return "COM1 (4,8 kbit/s)";
                }
                else if (profile.TransportLayers.PhysicalLayer.Bitrate == SolvoTra.IOLink.IODD.Types.Bitrate.COM2)
                {
                    return "COM2 (38,4 kbit/s)";
                }

                return "COM3 (230,4 kbit/s)";
            }
        }

        /// <summary>
        /// Prints the stored cycle time unscaled, followed by a μs unit.
        /// </summary>
        public string MinCycleTime
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return $"{_ioddModel.DeviceBasicInfo.MinCycleTime.ToString()} μs";
            }
        }

        /// <summary>
        /// Both process data texts append a byte unit to the stored length and need a variant and a
        /// model.
        /// </summary>
        public string ProcessDataInLength
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return $"{_ioddModel.DeviceBasicInfo.ProcessDataInLength.ToString()} byte";
            }
        }

        public string ProcessDataOutLength
        {
            get
            {
                if (_deviceVariant == null || _ioddModel == null)
                    return string.Empty;

                return $"{_ioddModel.DeviceBasicInfo.ProcessDataOutLength.ToString()} byte";
            }
        }

        /// <summary>
        /// Filled by the IoddModel setter; like the other flag setters, it notifies even when the
        /// value is unchanged.
        /// </summary>
        public bool DataStorage
        {
            get { return _dataStorage; }
            set
            {
                _dataStorage = value;
                OnPropertyChanged(nameof(DataStorage));
            }
        }

        public bool SioSupported
        {
            get { return _sioSupported; }
            set
            {
                _sioSupported = value;
                OnPropertyChanged(nameof(SioSupported));
            }
        }

        /// <summary>
        /// Only wireless basic info carries a bridge flag, so wired devices and a missing model
        /// both show "No".
        /// </summary>
        public string IsABridge
        {
            get
            {
                if (_ioddModel != null && _ioddModel.DeviceBasicInfo is DeviceBasicInfoWireless_t deviceBasicInfoWireless)
                    return deviceBasicInfoWireless.IsBridge ? "Yes" : "No";

                return "No";
            }
        }

        /// <summary>
        /// True only for a wireless description whose transport layers include a bridge layer; the
        /// file and merger-tool properties below apply the same test.
        /// </summary>
        public bool IsBridgeLayerDefined
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// The file name comes from the bridge layer and is empty for wired descriptions or when no
        /// bridge layer exists.
        /// </summary>
        public string DeviceIODDFile
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null)
                    {
                        return wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.DeviceFileName;
                    }
                }

                return string.Empty;
            }
        }

        public string BridgeIODDFile
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null)
                    {
                        return wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.BridgeFileName;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The merger tool is optional inside the bridge layer, so it is checked separately;
        /// MergerToolName and MergerToolVersion follow the same pattern.
        /// </summary>
        public string MergerToolVendorName
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null && wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool != null)
                    {
                        return wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool.VendorName;
                    }
                }

                return string.Empty;
            }
        }

        public string MergerToolName
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null && wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool != null)
                    {
                        return wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool.Name;
                    }
                }

                return string.Empty;
            }
        }

        public string MergerToolVersion
        {
            get
            {
                if (_ioddModel != null && _ioddModel is IOLinkDeviceDescriptionWireless_t wirelessIodd)
                {
                    if (wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer != null && wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool != null)
                    {
                        return wirelessIodd.CommNetworkProfile.TransportLayers.BridgeLayer.MergerTool.Version;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Same rule as IsABridge: only wireless basic info can yield "Yes".
        /// </summary>
        public string DoubleSlot
        {
            get
            {
                if (_ioddModel != null && _ioddModel.DeviceBasicInfo is DeviceBasicInfoWireless_t deviceBasicInfoWireless)
                    return deviceBasicInfoWireless.DoubleSlot ? "Yes" : "No";

                return "No";
            }
        }

        public bool BlockParameter
        {
            get { return _blockParameter; }
            set
            {
                _blockParameter = value;
                OnPropertyChanged(nameof(BlockParameter));
            }
        }

        public bool IsduSupported
        {
            get { return _isduSupported; }
            set
            {
                _isduSupported = value;
                OnPropertyChanged(nameof(IsduSupported));
            }
        }

        public bool BlobSupported
        {
            get { return _blobSupported; }
            set
            {
                _blobSupported = value;
                OnPropertyChanged(nameof(BlobSupported));
            }
        }

        public bool FirmwareSupported
        {
            get { return _firmwareSupported; }
            set
            {
                _firmwareSupported = value;
                OnPropertyChanged(nameof(FirmwareSupported));
            }
        }

        /// <summary>
        /// The three image properties only hold what the selection event supplies and are set to
        /// null by Reset.
        /// </summary>
        public Bitmap DeviceImage
        {
            get { return _deviceImage; }
            set
            {
                _deviceImage = value;
                OnPropertyChanged(nameof(DeviceImage));
            }
        }

        public Bitmap VendorImage
        {
            get { return _vendorImage; }
            set
            {
                _vendorImage = value;
                OnPropertyChanged(nameof(VendorImage));
            }
        }

        public Bitmap ConnectionSymbol
        {
            get { return _connectionSymbol; }
            set
            {
                _connectionSymbol = value;
                OnPropertyChanged(nameof(ConnectionSymbol));
            }
        }

        /// <summary>
        /// HasConnection follows the new value, and ConnectionType is announced because it is
        /// computed. Wires are then rebuilt from the connection's wire list.
        /// </summary>
        public Connection_t Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;

                HasConnection = _connection != null;

                OnPropertyChanged(nameof(ConnectionType));

                SetupWires();
            }
        }

        /// <summary>
        /// Maps the connection enum to a display label; a missing connection or a value outside the
        /// listed cases gives "-".
        /// </summary>
        public string ConnectionType
        {
            get
            {
                if (_connection == null)
                    return "-";

                switch (Connection.ConnectionType)
                {
                    case ConnectionTypes.M5:
                        return "M5 Connection";

                    case ConnectionTypes.M8:
                        return "M8 Connection";

                    case ConnectionTypes.M12_4pin:
                        return "M12-4 Connection";

                    case ConnectionTypes.M12_5pin:
                        return "M12-5 Connection";

                    case ConnectionTypes.Cable:
                        return "Cable Connection";

                    case ConnectionTypes.Other:
                        return "Other Connection";
                }

                return "-";
            }
        }

        /// <summary>
        /// Reads false unless the model's features define supported access locks. The setter writes
        /// straight into the model's feature data, not into a field of this class, so it expects a
        /// model with Features present. The three lock properties below work the same way.
        /// </summary>
        public bool DataStorageAccessLock
        {
            get
            {
                if (IoddModel != null && IoddModel.Features != null && IoddModel.Features.SupportedAccessLocksDefined())
                    return IoddModel.Features.SupportedAccessLocks.DataStorage;

                return false;
            }
            set
            {
                IoddModel.Features.SupportedAccessLocks.DataStorage = value;
                OnPropertyChanged(nameof(DataStorageAccessLock));
            }
        }

        public bool ParameterAccessLock
        {
            get
            {
                if (IoddModel != null && IoddModel.Features != null && IoddModel.Features.SupportedAccessLocksDefined())
                    return IoddModel.Features.SupportedAccessLocks.Parameter;

                return false;
            }
            set
            {
                IoddModel.Features.SupportedAccessLocks.Parameter = value;
                OnPropertyChanged(nameof(ParameterAccessLock));
            }
        }

        public bool LocalParametrizationAccessLock
        {
            get
            {
                if (IoddModel != null && IoddModel.Features != null && IoddModel.Features.SupportedAccessLocksDefined())
                    return IoddModel.Features.SupportedAccessLocks.LocalParametrization;

                return false;
            }
            set
            {
                IoddModel.Features.SupportedAccessLocks.LocalParametrization = value;
                OnPropertyChanged(nameof(LocalParametrizationAccessLock));
            }
        }

        public bool LocalUserInterfaceAccessLock
        {
            get
            {
                if (IoddModel != null && IoddModel.Features != null && IoddModel.Features.SupportedAccessLocksDefined())
                    return IoddModel.Features.SupportedAccessLocks.LocalUserInterface;

                return false;
            }
            set
            {
                IoddModel.Features.SupportedAccessLocks.LocalUserInterface = value;
                OnPropertyChanged(nameof(LocalUserInterfaceAccessLock));
            }
        }

        /// <summary>
        /// Only wired basic info carries the M-sequence capability, so wireless devices show an
        /// empty string. The text joins the byte count and the type label: a capability of 0x23
        /// gives "2 byte (TYPE_1_2)" whatever the process data lengths.
        /// </summary>
        public string OperateOdLength
        {
            get
            {
                if (_ioddModel == null || !(_ioddModel.DeviceBasicInfo is DeviceBasicInfo_t deviceBasicInfo))
                    return string.Empty;

                return $"{CalculateOperateOnrequestDataLength(deviceBasicInfo.MSequenceCapability, IoddModel.DeviceBasicInfo.ProcessDataInLength, IoddModel.DeviceBasicInfo.ProcessDataOutLength).ToString()} byte ({GetOperateType(deviceBasicInfo.MSequenceCapability, IoddModel.DeviceBasicInfo.ProcessDataInLength, IoddModel.DeviceBasicInfo.ProcessDataOutLength)})";
            }
        }

        /// <summary>
        /// Byte count and type are computed only for IODD_V11 basic info, and any other version
        /// shows the not-used resource text; a capability of 0x23 gives "8 byte (TYPE_1_V)".
        /// </summary>
        public string PreoperateOdLength
        {
            get
            {
                if (_ioddModel == null || !(_ioddModel.DeviceBasicInfo is DeviceBasicInfo_t deviceBasicInfo))
                    return string.Empty;

                if (IoddModel.DeviceBasicInfo.IoddVersion == IODDVersion.IODD_V11)
                {
                    return $"{CalculatePreoperateOnrequestDataLength(deviceBasicInfo.MSequenceCapability, IoddModel.DeviceBasicInfo.IoddVersion).ToString()} byte ({GetPreoperateType(deviceBasicInfo.MSequenceCapability, IoddModel.DeviceBasicInfo.IoddVersion)})";
                }

                return TextResources.DeviceInfoViewModel_t_PreoperateOdLength_NotUsed;
            }
        }

        /// <summary>
        /// Shows the profile's CompatibleWith flag as Yes or No.
        /// </summary>
        public string CompatibleWith
        {
            get
            {
                if (_ioddModel == null)
                    return string.Empty;

                return _ioddModel.GenericCommNetworkProfile.CompatibleWith ? "Yes" : "No";
            }
        }

        public ObservableCollection<ProfileId_t> ProfileCharacteristic
        {
            get
            {
                return _profileCharacteristic;
            }
        }

        public ObservableCollection<WireViewModel_t> Wires
        {
            get
            {
                return _wires;
            }
        }

        /// <summary>
        /// Computed from the collection count, so SetProfiles announces it after each rebuild.
        /// </summary>
        public bool HasProfileCharacteristic
        {
            get
            {
                return _profileCharacteristic.Count > 0;
            }
        }

        /// <summary>
        /// Normally driven by the Connection setter; Reset also sets it directly.
        /// </summary>
        public bool HasConnection
        {
            get
            {
                return _hasConnection;
            }
            set
            {
                _hasConnection = value;
                OnPropertyChanged(nameof(HasConnection));
            }
        }

        /// <summary>
        /// The collections are created once and refilled in place, so bound views keep the same
        /// instance.
        /// </summary>
        public ObservableCollection<Event_t> SupportedEvents => _supportedEvents;

        public ObservableCollection<ErrorType_t> SupportedErrors => _supportedErrors;

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        #region METHODS

        /// <summary>
        /// Takes the preoperate type code from bits 4 and 5 of the capability byte (0 to 3) and
        /// maps it to 1, 2, 8 or 32 bytes. For 0x23, shifting right by 4 gives 2 and masking keeps
        /// 2, so the result is 8; IODD_V10 always yields 0.
        /// </summary>
        private byte CalculatePreoperateOnrequestDataLength(byte mSequenceCapability, IODDVersion revision)
        {
            byte ontype = (byte)(mSequenceCapability >> 4 & 0x3);
            byte odlength = 0;
            if (revision != IODDVersion.IODD_V10)
            {
                switch (ontype)
                {
                    case 0x00: // Type 0
                        odlength = 1;
                        break;

                    case 0x01: // Type 1.1 / 1.2
                        odlength = 2;
                        break;

                    case 0x02:
                        odlength = 8;
                        break;                // Type 1.V

                    case 0x03:
                        odlength = 32;
                        break;               // Type 1.V
                }
            }
            else
            {
                odlength = 0;
            }
            return odlength;
        }

        /// <summary>
        /// Uses the same two-bit code as CalculatePreoperateOnrequestDataLength; codes 2 and 3
        /// share the TYPE_1_V label, and IODD_V10 yields an empty string.
        /// </summary>
        private string GetPreoperateType(byte mSequenceCapability, IODDVersion revision)
        {
            byte ontype = (byte)(mSequenceCapability >> 4 & 0x3);
            string odType = string.Empty;

            if (revision != IODDVersion.IODD_V10)
            {
                switch (ontype)
                {
                    case 0x00: // Type 0
                        odType = "TYPE_0";
                        break;

                    case 0x01: // Type 1.1 / 1.2
                        odType = "TYPE_1_2";
                        break;

                    case 0x02:
                    case 0x03:
                        odType = "TYPE_1_V";     // Type 1.V
                        break;
                }
            }

            return odType;
        }

        /// <summary>
        /// Takes the operate type code from bits 1 to 3 (0 to 7), the same bits
        /// CalculateOperateOnrequestDataLength reads, so both describe one type. Codes 2 and 3
        /// match no branch and return an empty string, and for codes 0, 6 and 7 the process data
        /// lengths decide the label.
        /// </summary>
        private string GetOperateType(byte mSequenceCapability, ushort pdInLength, ushort pdOutLength)
        {
            byte ontype = (byte)(mSequenceCapability >> 1 & 0x7);
            string odType = string.Empty;

            if (ontype == 0x01) // Type 1.2
            {
                odType = "TYPE_1_2";
            }
            else if (ontype == 0x04 || ontype == 0x05) // Type 2.V
            {
                odType = "TYPE_2_V";
            }
            else if (ontype == 0x06 || ontype == 0x07) // Type 1.V / Type 2.V
            {
                if (pdInLength == 0 && pdOutLength == 0)
                {
                    odType = "TYPE_1_V";
                }
                else
                {
                    odType = "TYPE_2_V";
                }
            }
            else if (ontype == 0x00) // Type 0 / Type 2.x
            {
                // For code 0, no process data means TYPE_0 and a length of 3 or more on either
                // side means Interleaved; smaller sizes pick one of the fixed combinations.
                if (pdInLength == 0 && pdOutLength == 0)
                {
                    odType = "TYPE_0";
                }
                else if (pdInLength >= 3 || pdOutLength >= 3)
                {
                    odType = "Interleaved";
                }
                else
                {
                    if (pdInLength == 1 && pdOutLength == 0)
                    {
                        odType = "TYPE_2_1";
                    }
                    else if (pdInLength == 2 && pdOutLength == 0)
                    {
                        odType = "TYPE_2_2";
                    }
                    else if (pdInLength == 0 && pdOutLength == 1)
                    {
                        odType = "TYPE_2_3";
                    }
                    else if (pdInLength == 0 && pdOutLength == 2)
                    {
                        odType = "TYPE_2_4";
                    }
                    else if (pdInLength == 1 && pdOutLength == 1)
                    {
                        odType = "TYPE_2_5";
                    }
                    else
                    {
                        // Any remaining pair of lengths up to 2, such as 2 in and 1 out, falls
                        // through to TYPE_2_6.
                        odType = "TYPE_2_6";
                    }
                }
            }

            return odType;
        }

        /// <summary>
        /// Codes 6 and 7 give 8 and 32 bytes whatever the process data sizes. Code 0 gives 2 bytes
        /// when either length is 3 or more and 1 otherwise, so 4 bytes in yields 2. Codes 2 and 3
        /// leave the result at 0.
        /// </summary>
        private byte CalculateOperateOnrequestDataLength(byte mSequenceCapability, ushort pdInLength, ushort pdOutLength)
        {
            byte ontype = (byte)(mSequenceCapability >> 1 & 0x7);
            byte odlength = 0;
            if (ontype == 0x01) // Type 1.2
            {
                odlength = 2;
            }
            else if (ontype == 0x04) // Type 2.V
            {
                odlength = 1;
            }
            else if (ontype == 0x05) // Type 2.V
            {
                odlength = 2;
            }
            else if (ontype == 0x06) // Type 1.V / Type 2.V
            {
                odlength = 8;
            }
            else if (ontype == 0x07) // Type 1.V / Type 2.V
            {
                odlength = 32;
            }
            else if (ontype == 0x00) // Type 0 / Type 2.x
            {
                if (pdInLength >= 3 || pdOutLength >= 3)
                {
                    odlength = 2;
                }
                else
                    odlength = 1;
            }

            return odlength;
        }

        /// <summary>
        /// Clears the list first and then wraps each wire of the connection in a new
        /// WireViewModel_t; the list stays empty while the model or the connection is missing.
        /// </summary>
        private void SetupWires()
        {
            Wires.Clear();

            if (IoddModel != null && Connection != null)
            {
                foreach (var wire in Connection.Wires)
                {
                    Wires.Add(new WireViewModel_t(wire));
                }
            }
        }

        /// <summary>
        /// Copies the model's events into the bound collection; a missing event collection or event
        /// list leaves it empty.
        /// </summary>
        private void InitializeSupportedEvents()
        {
            SupportedEvents.Clear();

            if (IoddModel != null && IoddModel.EventCollection != null && IoddModel.EventCollection.Events != null)
            {
                foreach (var supportedEvent in IoddModel.EventCollection.Events)
                {
                    SupportedEvents.Add(supportedEvent);
                }
            }
        }

        /// <summary>
        /// Same pattern as InitializeSupportedEvents, applied to the model's error types.
        /// </summary>
        private void InitializeSupportedErrors()
        {
            SupportedErrors.Clear();

            if (IoddModel != null && IoddModel.ErrorCollection != null && IoddModel.ErrorCollection.ErrorTypes != null)
            {
                foreach (var errorType in IoddModel.ErrorCollection.ErrorTypes)
                {
                    SupportedErrors.Add(errorType);
                }
            }
        }

        /// <summary>
        /// Resolves each profile id from the features in the current application language. Ids
        /// without a known entry get a placeholder with the unknown-profile text, so each id adds
        /// exactly one entry, in the order of the features list.
        /// </summary>
        private void SetProfiles()
        {
            ProfileCharacteristic.Clear();

            if (IoddModel != null && IoddModel.Features != null)
            {
                foreach (var profileId in IoddModel.Features.ProfileCharacteristic)
                {
                    ProfileId_t profile;
                    if (ProfileCharacteristicCollection_t.TryGetProfileId(profileId, ApplicationSettings_t.Instance.Language, out profile))
                    {
                        ProfileCharacteristic.Add(profile);
                    }
                    else
                    {
                        ProfileCharacteristic.Add(new ProfileId_t(profileId, TextResources.DeviceInfoViewModel_t_SetProfiles_UnknownProfile));
                    }
                }
            }

            OnPropertyChanged(nameof(HasProfileCharacteristic));
        }

        /// <summary>
        /// Order matters: the model is set first so that FileName and the variant setter read it,
        /// and Connection comes after the variant so wires are built with the final model. A null
        /// argument sets each value to null through the same setters.
        /// </summary>
        public void SetDeviceInfo(IoddChangedEventArgs selectedIoddEventArgs)
        {
            IoddModel = selectedIoddEventArgs?.SelectedIodd;
            FileName = IoddModel?.FileName;
            DeviceVariant = selectedIoddEventArgs?.SelectedVariant;
            DeviceImage = selectedIoddEventArgs?.DeviceSymbol;
            VendorImage = selectedIoddEventArgs?.VendorLogo;
            Connection = selectedIoddEventArgs?.Connection;
            ConnectionSymbol = selectedIoddEventArgs?.ConnectionSymbol;
        }

        /// <summary>
        /// IsPortWorking is not cleared here.
        /// </summary>
        public override void Reset()
        {
            // Goes through the setters, so flags, collections and notifications are cleared the
            // same way as when a new selection is applied.
            IoddModel = null;
            DeviceVariant = null;
            DeviceImage = null;
            VendorImage = null;
            Connection = null;
            ConnectionSymbol = null;
            HasConnection = false;
            FileName = null;
        }

        #endregion METHODS

        #region FIELDS

        /// <summary>
        /// These two objects are the sources every computed property reads; many getters return an
        /// empty string while either is null.
        /// </summary>
        private IOLinkDeviceDescriptionBase_t _ioddModel;
        private DeviceVariant_t _deviceVariant;
        private Bitmap _deviceImage;
        private Bitmap _vendorImage;
        private Bitmap _connectionSymbol;
        private bool _sioSupported;
        private bool _dataStorage;
        private bool _blockParameter;
        private bool _isduSupported;
        private bool _blobSupported;
        private bool _firmwareSupported;
        private Connection_t _connection;
        private readonly ObservableCollection<ProfileId_t> _profileCharacteristic = new ObservableCollection<ProfileId_t>();
        private readonly ObservableCollection<WireViewModel_t> _wires = new ObservableCollection<WireViewModel_t>();
        /// <summary>
        /// Starts true even though no connection is held until the Connection setter or Reset runs.
        /// </summary>
        private bool _hasConnection = true;
        private readonly ObservableCollection<Event_t> _supportedEvents = new ObservableCollection<Event_t>();
        private readonly ObservableCollection<ErrorType_t> _supportedErrors = new ObservableCollection<ErrorType_t>();
        /// <summary>
        /// Starts true, and only the IoddModel setter changes it, based on the basic-info type.
        /// </summary>
        private bool _isWiredConnection = true;
        /// <summary>
        /// Starts empty, but SetDeviceInfo and Reset can set it to null.
        /// </summary>
        private string _fileName = string.Empty;
        private bool _portWorking = false;

        #endregion FIELDS
    }
}

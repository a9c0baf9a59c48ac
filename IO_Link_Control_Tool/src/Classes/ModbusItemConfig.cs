/*
 * Describes the Modbus registers the tool reads and writes. ModbusItem is one entry: its start
 * address and register count, read and write flags, an optional MinValue to MaxValue range, and
 * the ConvertType that DataConverter uses to pick a formatter; Values holds the raw words and
 * InputString the edit text. ModbusMap builds three default tables in its constructor, for the EI
 * set, the PN set and private items, and adds three change-notifying mode flags and a COM port
 * name.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Newtonsoft.Json;
using SolvoTra.IO_Link_Control_Tool.PopUp;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Only InputString and Values raise property-changed notifications through ModelBase; the
    /// other members are plain auto-properties, so assigning them raises none.
    /// </summary>
    public class ModbusItem : ModelBase
    {

        #region JSON ファイルに保存するフィールド

        /// <summary>
        /// Address
        /// </summary>
        public UInt16 Address { get; set; }

        /// <summary>
        /// item name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// desc
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// input string
        /// </summary>
        private string inputString;
        public string InputString
        {
            get { return inputString; }
            set
            {
                inputString = value;
                NotifyPropertyChanged("InputString");
            }
        }

        /// <summary>
        /// Created on first read as AddressSize zero words, so a two-register IP item starts as [0,
        /// 0]; the length is fixed then, and a later AddressSize change does not resize it. Setting
        /// null makes the next read allocate again. Both the JSON and XML serializers skip it, so
        /// register contents are not stored with the configuration.
        /// </summary>
        [JsonIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public UInt16[] Values
        {
            get
            {
                if (values == null)
                    values = new UInt16[AddressSize];

                return values;
            }
            set
            {
                values = value;
                NotifyPropertyChanged("Values");
            }
        }
        private UInt16[] values;

        /// <summary>
        /// min
        /// </summary>
        public UInt16 MinValue { get; set; }

        /// <summary>
        /// max
        /// </summary>
        public UInt16 MaxValue { get; set; }

        /// <summary>
        /// Count of 16-bit registers from Address on: an item at 1033 with size 2 covers 1033 and
        /// 1034.
        /// </summary>
        public UInt16 AddressSize { get; set; } = 1;

        public MemoryType MemoryType { get; set; } = MemoryType.Register;

        /// <summary>
        /// Is read enable
        /// </summary>
        public bool IsReadAble { get; set; } = false;

        /// <summary>
        /// Is write enable
        /// </summary>
        public bool IsWriteAble { get; set; } = false;

        /// <summary>
        /// Is private
        /// </summary>
        public bool IsPrivate { get; set; } = false;

        /// <summary>
        /// use range
        /// </summary>
        public bool UseRange { get; set; } = false;


        /// <summary>
        /// converter type
        /// </summary>
        public ConvertType ConvertType { get; set; } = ConvertType.SingleConverter;

        #endregion JSON ファイルに保存するフィールド

    }
    
    /// <summary>
    /// Default register tables plus mode flags; the flags are XmlIgnore, so XML serialization skips
    /// them but not Comport or the lists.
    /// </summary>
    public class ModbusMap : ModelBase
    {
        #region 

        [System.Xml.Serialization.XmlIgnore]
        public bool IsPrivateMode
        {
            get { return isPrivateMode; }
            set 
            {
                isPrivateMode = value;
                NotifyPropertyChanged("IsPrivateMode");
            }
        }
        private bool isPrivateMode = false;

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModbusItemsEIMode
        {
            get { return isModbusItemsEIMode; }
            set
            {
                isModbusItemsEIMode = value;
                NotifyPropertyChanged("IsModbusItemsEIMode");
            }
        }
        private bool isModbusItemsEIMode = false;

        [System.Xml.Serialization.XmlIgnore]
        public bool IsModbusItemsPNMode
        {
            get { return isModbusItemsPNMode; }
            set 
            {
                isModbusItemsPNMode = value;
                NotifyPropertyChanged("IsModbusItemsPNMode");
            }
        }
        private bool isModbusItemsPNMode = false;

        #endregion 

        /// <summary>
        /// COM port Name
        /// </summary>
        public string Comport { get; set; } = "COM3";

        /// <summary>
        /// The constructor fills each list with defaults, so a new map already has entries; the
        /// public setters let a list be replaced whole.
        /// </summary>
        public ObservableCollection<ModbusItem> ModbusItemsEI { get; set; }
        public ObservableCollection<ModbusItem> ModbusItemsPN { get; set; }
        public ObservableCollection<ModbusItem> ModbusItemsPrivate { get; set; }

        public ModbusMap()
        {
            ModbusItemsEI = new ObservableCollection<ModbusItem>();
            // Ten registers hold 20 bytes, so NameConverter shows a product name of up to 20 ASCII
            // characters.
            ModbusItemsEI.Add(new ModbusItem() { Address = 104, AddressSize = 10, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.ProdName, Desc = Resources.TextResources.DescProdName, ConvertType = ConvertType.NameConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 103, AddressSize = 1, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.FWVer, Desc = Resources.TextResources.DescFWVer, ConvertType = ConvertType.FwVerConverter });
            // Range 0 to 255 here; the PN table uses 0 to 999 for the same address.
            ModbusItemsEI.Add(new ModbusItem() { Address = 1031, AddressSize = 1, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.RotarySwitch, Desc = Resources.TextResources.DescRotarySwitch, MinValue = 0, MaxValue = 255, UseRange = true, ConvertType = ConvertType.SingleConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1047, AddressSize = 3, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.OrigineMacID, Desc = Resources.TextResources.DescOrigineMacID, ConvertType = ConvertType.MacAddrConverter });
            // The network entries sit back to back: IP 1033 to 1034, port 1035, subnet 1036 to
            // 1037, gateway 1038 to 1039, DNS1 1040 to 1041, DNS2 1042 to 1043, MAC 1044 to 1046
            // and origin MAC 1047 to 1049, sized for the two words IpAddrConverter reads and the
            // three MacAddrConverter needs.
            ModbusItemsEI.Add(new ModbusItem() { Address = 1033, AddressSize = 2, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.IPAddress, Desc = Resources.TextResources.DescIPAddress, ConvertType = ConvertType.IpAddrConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1035, AddressSize = 1, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.PortNumber, Desc = Resources.TextResources.DescPortNumber, MinValue = 1, MaxValue = 65535, UseRange = true, ConvertType = ConvertType.SingleConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1036, AddressSize = 2, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.SubnetMask, Desc = Resources.TextResources.DescSubnetMask, ConvertType = ConvertType.IpAddrConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1038, AddressSize = 2, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.GWAddress, Desc = Resources.TextResources.DescGWAddress, ConvertType = ConvertType.IpAddrConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1044, AddressSize = 3, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.MACID, Desc = Resources.TextResources.DescMACID, ConvertType = ConvertType.MacAddrConverter });

            ModbusItemsEI.Add(new ModbusItem() { Address = 1040, AddressSize = 2, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.DNS1, Desc = Resources.TextResources.DescDNS1, ConvertType = ConvertType.IpAddrConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 1042, AddressSize = 2, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.DNS2, Desc = Resources.TextResources.DescDNS2, ConvertType = ConvertType.IpAddrConverter });

            // Entries 200 to 202 are write-only, as IsReadAble is false; 201 and 202 accept only 0
            // or 1.
            ModbusItemsEI.Add(new ModbusItem() { Address = 200, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.PrivateMode, Desc = Resources.TextResources.DescPrivateMode, UseRange = true, ConvertType = ConvertType.NameConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 201, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.FactoryState, Desc = Resources.TextResources.DescFactoryState, MinValue = 0, MaxValue = 1, UseRange = true, ConvertType = ConvertType.SingleConverter });
            ModbusItemsEI.Add(new ModbusItem() { Address = 202, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.SystemReset, Desc = Resources.TextResources.DescSystemReset, MinValue = 0, MaxValue = 1, UseRange = true, ConvertType = ConvertType.SingleConverter });

            ModbusItemsPN = new ObservableCollection<ModbusItem>();
            ModbusItemsPN.Add(new ModbusItem() { Address = 104, AddressSize = 10, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.ProdName, Desc = Resources.TextResources.DescProdName, ConvertType = ConvertType.NameConverter });
            ModbusItemsPN.Add(new ModbusItem() { Address = 103, AddressSize = 1, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.FWVer, Desc = Resources.TextResources.DescFWVer, ConvertType = ConvertType.FwVerConverter });
            ModbusItemsPN.Add(new ModbusItem() { Address = 1031, AddressSize = 1, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.RotarySwitch, Desc = Resources.TextResources.DescRotarySwitch, MinValue = 0, MaxValue = 999, UseRange = true, ConvertType = ConvertType.SingleConverter });
            ModbusItemsPN.Add(new ModbusItem() { Address = 1047, AddressSize = 3, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.OrigineMacID, Desc = Resources.TextResources.DescOrigineMacID, ConvertType = ConvertType.MacAddrConverter });

            // Sixteen registers hold 32 bytes of the name in DeviceNameConverter's
            // two-bytes-per-word packing.
            ModbusItemsPN.Add(new ModbusItem() { Address = 1051, AddressSize = 16, IsReadAble = true, IsWriteAble = true, Name = Resources.TextResources.ProfinetDeviceName, Desc = Resources.TextResources.DescProfinetDeviceName, ConvertType = ConvertType.DeviceNameConverter });

            ModbusItemsPN.Add(new ModbusItem() { Address = 200, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.PrivateMode, Desc = Resources.TextResources.DescPrivateMode, ConvertType = ConvertType.NameConverter });
            ModbusItemsPN.Add(new ModbusItem() { Address = 201, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.FactoryState, Desc = Resources.TextResources.DescFactoryState, MinValue = 0, MaxValue = 1, UseRange = true, ConvertType = ConvertType.SingleConverter });
            ModbusItemsPN.Add(new ModbusItem() { Address = 202, AddressSize = 1, IsReadAble = false, IsWriteAble = true, Name = Resources.TextResources.SystemReset, Desc = Resources.TextResources.DescSystemReset, MinValue = 0, MaxValue = 1, UseRange = true, ConvertType = ConvertType.SingleConverter });

            ModbusItemsPrivate = new ObservableCollection<ModbusItem>();
            // Every entry in this list sets IsPrivate, which neither of the other two tables does.
            ModbusItemsPrivate.Add(new ModbusItem() { Address = 114, AddressSize = 4, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.NetXVer, Desc = Resources.TextResources.DescNetXVer, IsPrivate = true, ConvertType = ConvertType.NetXVerOrProdDateConverter });
            ModbusItemsPrivate.Add(new ModbusItem() { Address = 118, AddressSize = 10, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.NetXName, Desc = Resources.TextResources.DescNetXName, IsPrivate = true, ConvertType = ConvertType.NameConverter });
            // Three words match NetXVerOrProdDateConverter's default Count of 3 and show as, for
            // example, "2023.10.31".
            ModbusItemsPrivate.Add(new ModbusItem() { Address = 203, AddressSize = 3, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.ProdDateTime, Desc = Resources.TextResources.DescProdDateTime, IsPrivate = true, ConvertType = ConvertType.NetXVerOrProdDateConverter });
            // One register gives two ASCII characters through NameConverter.
            ModbusItemsPrivate.Add(new ModbusItem() { Address = 206, AddressSize = 1, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.ProdCountry, Desc = Resources.TextResources.DescProdCountry, IsPrivate= true, ConvertType = ConvertType.NameConverter });
            // Three words match what FwDateConverter reads: year, month*100+day and
            // hour*100+minute.
            ModbusItemsPrivate.Add(new ModbusItem() { Address = 210, AddressSize = 3, IsReadAble = true, IsWriteAble = false, Name = Resources.TextResources.FWDateTime, Desc = Resources.TextResources.DescFWDateTime, IsPrivate = true, ConvertType = ConvertType.FwDateConverter});
        }
    }
}

/*
 * Lets the user read and write Modbus registers of a device over a serial line, from a WPF control
 * that binds to itself. Each of the three commands does the same setup. It first takes the
 * connected master offline on a worker thread. It then opens a fresh serial port named by
 * Master.ComPorts at 9600 baud, 8 data bits, no parity and two stop bits, and wraps it in a Modbus
 * ASCII master. Results go into the Values of the ModbusItem objects held by ModbusMap. Text at
 * register 1051 is split across two equal blocks, at 1051 and 1067, with a leading length byte.
 * Errors end in a message box rather than leaving the command.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SolvoTra.IO_Link_Control_Tool.Classes;
using SolvoTra.IO_Link_Control_Tool.Masters;
using SolvoTra.IO_Link_Control_Tool.Resources;


namespace SolvoTra.IO_Link_Control_Tool.User_Controls
{
  /// <summary>
  /// Interaction logic for ModbusControl.xaml
  /// </summary>
  public partial class ModbusControl : UserControl, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Skips null or empty names, so it cannot raise the notice that WPF reads as all properties
    /// having changed. With CallerMemberName, the calling property's name is filled in.
    /// </summary>
    public void NotifyPropertyChanged([CallerMemberName] string name = null)
    {
      if (!string.IsNullOrEmpty(name)) { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    /// <summary>
    /// Raises PropertyChanged on every set, even when the same map is assigned again, so bindings
    /// that go through ModbusMap pick up a replaced map.
    /// </summary>
    public ModbusMap ModbusMap
    {
      get { return modbusMap; }
      set
      {
        modbusMap = value;
        NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// Must be set before any command runs. Every command reads its ConnectionState and ComPorts,
    /// and CommandReadAllMethod also reads its MasterInfo; a null value ends in the commands' catch
    /// blocks.
    /// </summary>
    public MasterConnection_t Master { get; set; }
    public RelayCommand<ModbusItem> CommandWrite { get; set; }
    public RelayCommand<ModbusItem> CommandRead { get; set; }
    public RelayCommand CommandReadAll { get; set; }

    /// <summary>
    /// The serial port the commands open comes from Master.ComPorts, not from this Comport value.
    /// </summary>
    private ModbusMap modbusMap = new ModbusMap() { Comport = "COM3" };

    public ModbusControl()
    {
      InitializeComponent();
      CommandWrite = new RelayCommand<ModbusItem>(CommandWriteMethod);
      CommandRead = new RelayCommand<ModbusItem>(CommandReadMethod);
      CommandReadAll = new RelayCommand(CommandReadAllMethod);
      // The control is its own binding source, so the XAML binds to ModbusMap and the commands
      // directly. The command properties do not notify, so they are created before this line for
      // the first bindings to find them.
      this.DataContext = this;
    }

    /// <summary>
    /// Because this is async void, every error must stay inside this method. Errors such as a
    /// failed port open, a Modbus timeout or a null Master end in the catch, which shows the
    /// error message. All requests go to slave id 1.
    /// </summary>
    private async void CommandWriteMethod(ModbusItem param)
    {
      try 
      {
        // Going offline is awaited before the port is opened, so the open never overlaps it, and
        // running it through Task.Run keeps the UI thread free meanwhile.
        if (Master.ConnectionState == SolvoTra.ControlTool.Shared.Classes.ConnectionState.ConnectedOnline)
        {
          await Task.Run(() => Master.GoOffline());
        }
        // The using block closes and disposes the port on every path out, including the early
        // return for over-long text and any exception.
        using (SerialPort port = new SerialPort(Master.ComPorts))
        {

          port.BaudRate = 9600;
          port.DataBits = 8;
          port.Parity = Parity.None;
          port.StopBits = StopBits.Two;
          port.Open();
          var adapter = new Modbus.Serial.SerialPortAdapter(port);
          // The same line settings and framing are repeated in all three commands, so a change to
          // them must be made in each.
          Modbus.Device.IModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateAscii(adapter);

          // Items that are not writable or not registers are left untouched, with no message and
          // no change to InputString.
          if (param.IsWriteAble && param.MemoryType == MemoryType.Register)
          {
            System.Windows.Data.IValueConverter converter = new DataConverter();
            // ConvertBack receives the item itself as its parameter. A null result counts as
            // unparseable input and turns InputString into the error text below.
            ushort[] data = converter.ConvertBack(param.InputString, typeof(ushort[]), param, CultureInfo.CurrentUICulture) as ushort[];
            if (data != null)
            {
              // Address 1051 holds text rather than numbers. The string is written as raw ASCII
              // bytes, prefixed by a length byte, across the block at 1051 and a second block of
              // the same size at 1067.
              if (param.Address == 1051)
              {
                // count is the byte capacity of one block, at two bytes per register. With
                // AddressSize 16 it is 32, so the text may be at most 2*32-1 = 63 bytes, because
                // one byte is taken by the length prefix.
                int count = param.AddressSize*2;
                List<uint> size = new List<uint>();
                List<ushort> registers = new List<ushort>();

                //convert to byte arr - most significant 
                byte[] bytesInput = Encoding.ASCII.GetBytes(param.InputString);
                if (bytesInput.Length > 2 * count - 1)
                {
                  // Over-long text is rejected before anything is sent, so neither block changes
                  // on the device.
                  param.InputString = "Syntex Error";
                  return;
                }
                byte[] mostbytes = new byte[count];
                Array.Clear(mostbytes, 0, mostbytes.Length);

                #region write regiter 1051-1066
                // Block one holds the length byte at index 0 and then up to count-1 characters. A
                // 5-character string fills indexes 1 to 5 and leaves the rest zero.
                if (bytesInput.Length < count)
                {
                  Array.Copy(bytesInput, 0, mostbytes, 1, bytesInput.Length);                 
                }
                else
                {
                  Array.Copy(bytesInput, 0, mostbytes, 1, count-1);
                }
                // The prefix is the string's character count cast to one byte. The read path later
                // uses it to decide how many text bytes to return.
                mostbytes[0] = (byte)param.InputString.Length;
                //write most signficant data
                for (int i = 0; i < mostbytes.Length; i += 2)
                {
                  if (i == mostbytes.Length - 1)
                  {
                    ushort registerData = (ushort)((mostbytes[i] << 8) | 0);
                    registers.Add(registerData);
                  }
                  else
                  {
                    // Bytes are packed big-endian, with the even index in the high byte. For "Ab",
                    // the bytes 2, 'A', 'b' give registers 0x0241 and 0x6200.
                    ushort registerData = (ushort)((mostbytes[i] << 8) | mostbytes[i + 1]);
                    registers.Add(registerData);
                  }
                }
                // Block one is sent before block two is built. If this write throws, the catch is
                // reached and block two is not written.
                master.WriteMultipleRegisters(1, param.Address, registers.ToArray());
                registers.Clear();
                #endregion write regiter 1051-1066


                #region write regiter 1067-1082
                //convert to byte arr - least significant 
                byte[] leastbytes = new byte[count];
                Array.Clear(leastbytes, 0, leastbytes.Length);
                if (bytesInput.Length >= count)
                {
                  // This copy starts at byte count-1, the first character that did not fit in
                  // block one. Input longer than 2*count-1 bytes was rejected before block one
                  // was written.
                  Array.Copy(bytesInput, count - 1, leastbytes, 0, bytesInput.Length - count + 1);
                }              
                // Block two has no prefix and always covers count bytes, so exactly AddressSize
                // registers go to 1067. Text short enough for block one leaves block two all
                // zeros, which overwrites any older tail stored there.
                for (int i = 0; i < count; i += 2)
                {
                  ushort registerData = (ushort)((leastbytes[i] << 8) | leastbytes[i + 1]);
                  registers.Add(registerData);
                }
                master.WriteMultipleRegisters(1, 1067, registers.ToArray());
                registers.Clear();
                #endregion write regiter 1067-1082

                // Reads both blocks back and replaces Values with the stored text, lowercased and
                // without its length byte. What is shown is therefore what the device returned,
                // not what was typed.
                if (param.IsReadAble)
                {
                  int byteCount = param.AddressSize * 4;
                  ushort[] firstBlock = new ushort[param.AddressSize];
                  ushort[] secondBlock = new ushort[param.AddressSize];
                  ushort[] textRegisters = new ushort[param.AddressSize*2];
                  byte[] original = new byte[byteCount];
                  byte[] result = new byte[original.Length];
                  Array.Clear(original, 0, original.Length);
                  Array.Clear(result, 0, result.Length);

                  // Both blocks are read with the input-register function, at the same size,
                  // AddressSize, that was written.
                  firstBlock = await master.ReadInputRegistersAsync(1, param.Address, param.AddressSize);
                  secondBlock = await master.ReadInputRegistersAsync(1, 1067, param.AddressSize);

                  int registerIndex = 0;
                  // Joins the two blocks into one big-endian stream of 4*AddressSize bytes.
                  // Registers 0 to AddressSize-1 come from block one and the rest come from block
                  // two, at index registerIndex-AddressSize.
                  for (int i = 0; i < byteCount; i += 2)
                  {
                    if (registerIndex > param.AddressSize - 1)
                    {
                      byte[] registerBytes = ConvertUint16ToBigEndianBytes(secondBlock[registerIndex - param.AddressSize]);
                      original[i] = registerBytes[0];
                      original[i + 1] = registerBytes[1];
                    }
                    else
                    {
                      byte[] registerBytes = ConvertUint16ToBigEndianBytes(firstBlock[registerIndex]);
                      original[i] = registerBytes[0];
                      original[i + 1] = registerBytes[1];
                    }
                    registerIndex++;
                  }

                  // Byte 0 is the length prefix. The remaining bytes shift left by one into
                  // result, whose last byte stays zero.
                  size.Add(original[0]);
                  Array.Copy(original, 1, result, 0, original.Length - 1);

                  // ToLower runs on the whole decoded buffer, padding included, and the string is
                  // encoded back to ASCII at one byte per character.
                  string lowerData = Encoding.ASCII.GetString(result).ToLower();

                  Array.Clear(result, 0, result.Length);
                  result = Encoding.ASCII.GetBytes(lowerData);


                  registerIndex = 0;
                  // Only the first size bytes are packed, and an odd size also takes the following
                  // byte as the low half. With prefix 3, text "abc" and zeros after it, the result
                  // is 0x6162, 0x6300 and zeros. A prefix larger than the buffer throws, and the
                  // catch reports it.
                  for (int i = 0; i < size[0]; i += 2)
                  {
                    textRegisters[registerIndex] = (ushort)((result[i] << 8) | result[i + 1]);
                    registerIndex++;
                  }

                  param.Values = textRegisters;
                }
              }
              else
              {
                // Other registers take the converted numbers, cut or zero-padded to exactly
                // AddressSize values. With AddressSize 4, input {7, 9} is sent as {7, 9, 0, 0},
                // and six values keep only their first four.
                if (data.Length != param.AddressSize)
                {
                  List<ushort> paddedData = new List<ushort>();
                  for (int i = 0; i < param.AddressSize; i++)
                  {
                    if(data.Length > i)
                    {
                      paddedData.Add(data[i]);
                    }
                    else
                    {
                      paddedData.Add(0);
                    }
                  }
                  data = paddedData.ToArray();
                }

                master.WriteMultipleRegisters(1, param.Address, data);

                if (param.IsReadAble)
                {
                  // This read-back runs synchronously and replaces Values with what the device
                  // reports at the same addresses.
                  param.Values = master.ReadInputRegisters(1, param.Address, param.AddressSize);
                }
              }

              #region toggle private mode
              // Writing "AT" to address 200 flips IsPrivateMode each time. The flip happens only
              // when the write above did not throw, and before InputString is cleared.
              if (param.Address == 200 && param.InputString == "AT")
              {
                if (ModbusMap.IsPrivateMode)
                  ModbusMap.IsPrivateMode = false;
                else
                  ModbusMap.IsPrivateMode = true;
              }
              #endregion toggle private mode

              // Clearing the input marks success. On a converter failure the field shows the error
              // text instead, and on an exception it keeps what was typed.
              param.InputString = "";
            }
            else
            {
              param.InputString = "Syntex Error";
            }

          }
          else
          {
            //Basic Error
          }
        }
      }
      catch (Exception ex)
      {
        //Port Error
        MessageBox.Show(ex.Message, TextResources.informationAlarm, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// Reads one item. Only readable register items are read, replacing Values; for anything else
    /// the port is opened and closed with no request.
    /// </summary>
    private async void CommandReadMethod(ModbusItem param)
    {
      try
      {
        if (Master.ConnectionState == SolvoTra.ControlTool.Shared.Classes.ConnectionState.ConnectedOnline)
        {
          await Task.Run(() => Master.GoOffline());
        }
        using (SerialPort port = new SerialPort(Master.ComPorts))
        {

          port.BaudRate = 9600;
          port.DataBits = 8;
          port.Parity = Parity.None;
          port.StopBits = StopBits.Two;
          port.Open();
          var adapter = new Modbus.Serial.SerialPortAdapter(port);
          Modbus.Device.IModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateAscii(adapter);

          if (param.IsReadAble && param.MemoryType == MemoryType.Register)
          {
            // Writable and read-only items are both read with the input-register function, as
            // CommandReadAllMethod does.
            param.Values = master.ReadInputRegisters(1, param.Address, param.AddressSize);
          }
          else
          {
            //Basic Error
          }
        }
      }
      catch
      {
        //Port Error
        MessageBox.Show(TextResources.Theinformationcouldnotberead, TextResources.informationAlarm, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Reads every readable register item in the list chosen by the master's model, then the
    /// private items, all over one port opening. Reads run in list order and stop at the first
    /// exception. Items read before it keep their new Values, and the completion message appears
    /// only if every read succeeded.
    /// </summary>
    private async void CommandReadAllMethod()
    {
      try
      {
        if (Master.ConnectionState == SolvoTra.ControlTool.Shared.Classes.ConnectionState.ConnectedOnline)
        {
          await Task.Run(() => Master.GoOffline());
        }
        using (SerialPort port = new SerialPort(Master.ComPorts))
        {

          port.BaudRate = 9600;
          port.DataBits = 8;
          port.Parity = Parity.None;
          port.StopBits = StopBits.Two;
          port.Open();
          var adapter = new Modbus.Serial.SerialPortAdapter(port);
          Modbus.Device.IModbusSerialMaster master = Modbus.Device.ModbusSerialMaster.CreateAscii(adapter);

          var modelCheck = Master.MasterInfo.ModelCheckEnabled;

          // ModelCheckEnabled picks which list is read and which mode flag is set. A value
          // matching none of the three cases reads no model list and leaves both flags as they
          // were.
          switch (modelCheck)
          {
            case (int)ModelEnum.None:
              ModbusMap.IsModbusItemsEIMode = false;
              ModbusMap.IsModbusItemsPNMode = false;
              break;

            case (int)ModelEnum.EI:
              {
                ModbusMap.IsModbusItemsEIMode = true;
                ModbusMap.IsModbusItemsPNMode = false;
                foreach (ModbusItem item in ModbusMap.ModbusItemsEI)
                {
                  if (item.IsReadAble && item.MemoryType == MemoryType.Register)
                  {
                    if (item.IsWriteAble)
                    {
                      // Writable text at 1051 is decoded the same way as in the write read-back:
                      // the length prefix is taken off, the text lowercased and packed into
                      // 2*AddressSize registers.
                      if (item.Address == 1051)
                      {
                        int byteCount = item.AddressSize * 4;
                        ushort[] firstBlock = new ushort[item.AddressSize];
                        ushort[] secondBlock = new ushort[item.AddressSize];
                        ushort[] textRegisters = new ushort[item.AddressSize*2];
                        byte[] original = new byte[byteCount];
                        byte[] result = new byte[original.Length];
                        Array.Clear(original, 0, original.Length);
                        Array.Clear(result, 0, result.Length);

                        firstBlock = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                        secondBlock = await master.ReadInputRegistersAsync(1, 1067, item.AddressSize);

                        int registerIndex = 0;
                        for (int i = 0; i < byteCount; i += 2)
                        {
                          if (registerIndex > item.AddressSize - 1)
                          {
                            byte[] registerBytes = ConvertUint16ToBigEndianBytes(secondBlock[registerIndex - item.AddressSize]);
                            original[i] = registerBytes[0];
                            original[i + 1] = registerBytes[1];
                          }
                          else
                          {
                            byte[] registerBytes = ConvertUint16ToBigEndianBytes(firstBlock[registerIndex]);
                            original[i] = registerBytes[0];
                            original[i + 1] = registerBytes[1];
                          }
                          registerIndex++;
                        }

                        // size is the length byte from the device. Only that many text bytes are
                        // packed, and the rest of textRegisters stays zero.
                        int size = original[0];
                        Array.Copy(original, 1, result, 0, original.Length - 1);

                        string lowerData = Encoding.ASCII.GetString(result).ToLower();

                        Array.Clear(result, 0, result.Length);
                        result = Encoding.ASCII.GetBytes(lowerData);


                        registerIndex = 0;
                        for (int i = 0; i < size; i += 2)
                        {
                          textRegisters[registerIndex] = (ushort)((result[i] << 8) | result[i + 1]);
                          registerIndex++;
                        }

                        item.Values = textRegisters;
                      }
                      else
                      {
                        item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                      }
                    }
                    else
                    {
                      // Read-only address 103 is paired with a block of the same size at 213.
                      // Values holds the 103 block first and then the 213 block, so with
                      // AddressSize 2 it has four entries.
                      if (item.Address == 103)
                      {
                        ushort[] mostResult = new ushort[item.AddressSize];
                        ushort[] leastResult = new ushort[item.AddressSize];
                        ushort[] merged = new ushort[item.AddressSize+item.AddressSize];

                        mostResult = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                        leastResult = await master.ReadInputRegistersAsync(1, 213, item.AddressSize);

                        Array.Copy(mostResult, 0, merged, 0, item.AddressSize);
                        Array.Copy(leastResult, 0, merged, item.AddressSize, item.AddressSize);

                        item.Values = merged;
                      }
                      else
                      {
                        item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                      }
                    }

                  }
                  else
                  {
                    //Basic Error
                  }
                }
              }
              break;

            // Same steps as the EI case, applied to ModbusItemsPN with the PN flag set instead.
            case (int)ModelEnum.PN:
              {
                ModbusMap.IsModbusItemsEIMode = false;
                ModbusMap.IsModbusItemsPNMode = true;
                foreach (ModbusItem item in ModbusMap.ModbusItemsPN)
                {
                  if (item.IsReadAble && item.MemoryType == MemoryType.Register)
                  {
                    if (item.IsWriteAble)
                    {
                      if (item.Address == 1051)
                      {
                        int byteCount = item.AddressSize * 4;
                        ushort[] firstBlock = new ushort[item.AddressSize];
                        ushort[] secondBlock = new ushort[item.AddressSize];
                        ushort[] textRegisters = new ushort[item.AddressSize * 2];
                        byte[] original = new byte[byteCount];
                        byte[] result = new byte[original.Length];
                        Array.Clear(original, 0, original.Length);
                        Array.Clear(result, 0, result.Length);

                        firstBlock = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                        secondBlock = await master.ReadInputRegistersAsync(1, 1067, item.AddressSize);

                        int registerIndex = 0;
                        for (int i = 0; i < byteCount; i += 2)
                        {
                          if (registerIndex > item.AddressSize - 1)
                          {
                            byte[] registerBytes = ConvertUint16ToBigEndianBytes(secondBlock[registerIndex - item.AddressSize]);
                            original[i] = registerBytes[0];
                            original[i + 1] = registerBytes[1];
                          }
                          else
                          {
                            byte[] registerBytes = ConvertUint16ToBigEndianBytes(firstBlock[registerIndex]);
                            original[i] = registerBytes[0];
                            original[i + 1] = registerBytes[1];
                          }
                          registerIndex++;
                        }

                        int size = original[0];
                        Array.Copy(original, 1, result, 0, original.Length - 1);

                        string lowerData = Encoding.ASCII.GetString(result).ToLower();

                        Array.Clear(result, 0, result.Length);
                        result = Encoding.ASCII.GetBytes(lowerData);


                        registerIndex = 0;
                        for (int i = 0; i < size; i += 2)
                        {
                          textRegisters[registerIndex] = (ushort)((result[i] << 8) | result[i + 1]);
                          registerIndex++;
                        }

                        item.Values = textRegisters;
                      }
                      else 
                      {
                        item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                      }
                    }
                    else
                    {
                      if (item.Address == 103)
                      {
                        ushort[] mostResult = new ushort[item.AddressSize];
                        ushort[] leastResult = new ushort[item.AddressSize];
                        ushort[] merged = new ushort[item.AddressSize + item.AddressSize];

                        mostResult = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                        leastResult = await master.ReadInputRegistersAsync(1, 213, item.AddressSize);

                        Array.Copy(mostResult, 0, merged, 0, item.AddressSize);
                        Array.Copy(leastResult, 0, merged, item.AddressSize, item.AddressSize);

                        item.Values = merged;
                      }
                      else
                      {
                        item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
                      }
                    }
                  }
                  else
                  {
                    //Basic Error
                  }
                }
              }
              break;
          }

          // Private items are read after the model list whatever the model, whether or not private
          // mode is on. Writable and read-only items take the same single read.
          foreach (ModbusItem item in ModbusMap.ModbusItemsPrivate)
          {
            if (item.IsReadAble && item.MemoryType == MemoryType.Register)
            {
              if (item.IsWriteAble)
              {
                item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
              }
              else
              {
                item.Values = await master.ReadInputRegistersAsync(1, item.Address, item.AddressSize);
              }
            }
            else
            {
              //Basic Error
            }
          }
          // Shown inside the using block, so the port stays open until the user dismisses the
          // message.
          MessageBox.Show(TextResources.Allreadoperationsarecomplete, TextResources.informationAlarm, MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch
      {
        // Every failure, including a null Master, a missing MasterInfo or a port that will not
        // open, shows this one fixed message; the exception text is not shown.
        MessageBox.Show(TextResources.Theinformationcouldnotberead, TextResources.informationAlarm, MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Splits a register into two bytes, high byte first, matching the packing the write path uses.
    /// For example, 0x4162 gives {0x41, 0x62}.
    /// </summary>
    private byte[] ConvertUint16ToBigEndianBytes(ushort data)
    {
      byte high = (byte)((data & 0xFF00) >> 8);
      byte low = (byte)(data & 0x00FF);

      return new byte[] { high, low };
    }
  }
}

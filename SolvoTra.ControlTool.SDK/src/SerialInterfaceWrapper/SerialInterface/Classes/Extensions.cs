/*
 * Packs a port's digital input and output settings into single configuration bytes by shifting
 * each setting into its own bit field.
 */
using System;

namespace SolvoTra.SerialInterfaceWrapper.SerialInterface.Classes
{
	/// <summary> 
	/// Extension for SerialInterface classes. Static extension functions may exist here.
	/// </summary>
	static internal class Extensions
	{
		public static Byte EncodeInputConfiguration(this PortSIOConfiguration_t portCQSIOConfiguration)
		{
			// Threshold goes in bits 6-7, current strength from bit 4, mode in the low bits;
			// threshold 1, strength 2, mode 3 gives 0x40|0x20|0x03 = 0x63. Values are ORed without
			// masking, so each must fit its field.
			Byte diThreshold = (Byte)((Byte)portCQSIOConfiguration.DigitalInputThreshold << 6);
			Byte diCurrentStrength = (Byte)((Byte)portCQSIOConfiguration.DigitalInputCurrentStrength << 4);
			Byte diMode = (Byte)portCQSIOConfiguration.DigitalInputMode;
			return (Byte)(diThreshold | diCurrentStrength | diMode);
		}

		public static Byte EncodeOutputConfiguration(this PortSIOConfiguration_t portCQSIOConfiguration)
		{
			// Slope goes from bit 4 and mode in the low bits; slope 1 and mode 2 give 0x12.
			Byte do_Slope = (Byte)((Byte)portCQSIOConfiguration.DigitalOutputSlope << 4);
			Byte do_Mode = (Byte)portCQSIOConfiguration.DigitalOutputMode;
			return (Byte)(do_Slope | do_Mode);
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using SolvoTra.IOLink.IODD.Types;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    public static class Utility
    {
        // The ISDU error types of the IO-Link interface specification, by error code and
        // additional code.
        private static readonly Dictionary<ushort, string> _isduErrors = new Dictionary<ushort, string>
        {
            { 0x8000, "Device application error - no details" },
            { 0x8011, "Index not available" },
            { 0x8012, "Subindex not available" },
            { 0x8020, "Service temporarily not available" },
            { 0x8021, "Service temporarily not available - local control" },
            { 0x8022, "Service temporarily not available - device control" },
            { 0x8023, "Access denied" },
            { 0x8030, "Parameter value out of range" },
            { 0x8031, "Parameter value above limit" },
            { 0x8032, "Parameter value below limit" },
            { 0x8033, "Parameter length overrun" },
            { 0x8034, "Parameter length underrun" },
            { 0x8035, "Function not available" },
            { 0x8036, "Function temporarily unavailable" },
            { 0x8040, "Invalid parameter set" },
            { 0x8041, "Inconsistent parameter set" },
            { 0x8082, "Application not ready" },
        };

        /// <summary>
        /// The [Description] of an enum member, else its name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        public static string GetDescriptionFromRole(UserRole userRole) => GetEnumDescription(userRole);

        /// <summary>
        /// The standard name of an ISDU error; 0x81 is the vendor specific error code.
        /// </summary>
        public static string GetErrorDescription(byte errorCode, byte additionalCode)
        {
            if (_isduErrors.TryGetValue((ushort)(errorCode << 8 | additionalCode), out string description))
                return description;
            if (errorCode == 0x81)
                return string.Format("Vendor specific error (0x{0:X2})", additionalCode);
            return string.Format("Unknown error (0x{0:X2}{1:X2})", errorCode, additionalCode);
        }

        /// <summary>
        /// Bytes as hex pairs separated by spaces ("01 2A FF"), the form StringToByteArray reads.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data).Replace('-', ' ');
        }

        /// <summary>
        /// Hex pairs, separated by spaces, '-', ':' or ',' or not at all; throws on any other text.
        /// </summary>
        public static byte[] StringToByteArrayUnsafe(string text)
        {
            string hex = new string((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && c != '-' && c != ':' && c != ',').ToArray());
            if (hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
                throw new FormatException("The text is not a sequence of hex byte pairs.");
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return data;
        }

        /// <summary>
        /// As StringToByteArrayUnsafe, but text that isn't hex pairs gives an empty array.
        /// </summary>
        public static byte[] StringToByteArray(string text)
        {
            try
            {
                return StringToByteArrayUnsafe(text);
            }
            catch (FormatException)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// The TreeViewItem that shows item, searched through the containers generated so far.
        /// </summary>
        public static TreeViewItem FindTreeViewItem<T>(ItemsControl container, T item)
        {
            if (container == null) return null;
            if (container.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem found) return found;
            foreach (object child in container.Items)
            {
                if (container.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem childItem)
                {
                    var result = FindTreeViewItem(childItem, item);
                    if (result != null) return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to create a file in the directory; false (or the exception, if asked) when it can't.
        /// </summary>
        public static bool IsDirectoryWritable(string path, bool throwIfFails)
        {
            try
            {
                using (File.Create(Path.Combine(path, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch when (!throwIfFails)
            {
                return false;
            }
        }
    }
}

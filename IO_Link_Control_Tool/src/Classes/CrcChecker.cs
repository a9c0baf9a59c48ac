using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvoTra.IO_Link_Control_Tool.Classes
{
    /// <summary>
    /// Guards the settings file: its "crc" key holds the CRC-32 of the file's JSON written
    /// compactly with "crc" set to 0, so a file changed outside the app is refused at start.
    /// </summary>
    public static class CrcChecker
    {
        private static readonly uint[] _table = CreateTable();

        /// <summary>
        /// True when the file is JSON whose "crc" matches its content.
        /// </summary>
        public static bool CheckFile(string path)
        {
            try
            {
                JObject settings = JObject.Parse(File.ReadAllText(path));
                JToken crc = settings["crc"];
                if (crc == null || crc.Type != JTokenType.Integer) return false;
                return (uint)crc == Compute(settings);
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException || ex is OverflowException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the settings' JSON with its CRC put into "crc", creating the folder if needed.
        /// </summary>
        public static void WriteFile(string path, string json)
        {
            JObject settings = JObject.Parse(json);
            settings["crc"] = Compute(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, settings.ToString(Formatting.Indented));
        }

        private static uint Compute(JObject settings)
        {
            var copy = (JObject)settings.DeepClone();
            copy["crc"] = 0;
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(copy.ToString(Formatting.None)))
                crc = _table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        // CRC-32 as Ethernet and zip use it (reflected polynomial 0xEDB88320).
        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }
    }
}

namespace SolvoTra.IODDCatalogWpf.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using SolvoTra.IOLink.IODD.Types;

    /// <summary>
    /// One device variant of an IODD in the catalog, with the image files its IODD names
    /// (null where the catalog folder holds no such file).
    /// </summary>
    public sealed class CatalogDevice_t
    {
        public IOLinkDeviceDescriptionBase_t Iodd { get; internal set; }
        public DeviceVariant_t Variant { get; internal set; }

        /// <summary>
        /// The wired connection of the variant; null for a wireless device.
        /// </summary>
        public Connection_t Connection { get; internal set; }
        public string VendorLogoPath { get; internal set; }
        public string DeviceSymbolPath { get; internal set; }
        public string ConnectionSymbolPath { get; internal set; }

        public ushort VendorId => Iodd.DeviceIdentity.VendorId;
        public uint DeviceId => Iodd.DeviceIdentity.DeviceId;
        public string ProductId => Variant.ProductId;
        public IODDVersion IoddVersion => Iodd.DeviceBasicInfo.IoddVersion;
        public string VendorName => Iodd.DeviceIdentity.VendorName;
        public string DeviceName => Variant.Name?.Value ?? Iodd.DeviceIdentity.DeviceName?.Value;
        public string FileName => Path.GetFileName(Iodd.FileName);
    }

    /// <summary>
    /// The IODD files of the catalog folder and their device variants. An import copies an IODD
    /// file, or the files of a zip holding one with its images, into the folder.
    /// </summary>
    public sealed class IoddCatalog_t
    {
        static readonly string CommonFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Miledor", "IO-Link");

        /// <summary>
        /// The catalog's own folder, beside the standard definitions the settings name by default.
        /// </summary>
        public static string DefaultDirectory => Path.Combine(CommonFolder, "IODD");

        public string CatalogDirectory { get; }

        /// <summary>
        /// The standard definitions the IODDs are read with: 1.1, 1.0.1 and the 1.1 units.
        /// </summary>
        public string[] StandardFiles { get; }
        public List<CatalogDevice_t> Devices { get; } = new List<CatalogDevice_t>();

        /// <summary>
        /// The files of the last Load that are not IODDs, with the reason.
        /// </summary>
        public List<string> Problems { get; } = new List<string>();

        public IoddCatalog_t(string directory, string standardDefinitionV11Path, string standardDefinitionV101Path, string standardUnitDefinitionV11Path)
        {
            CatalogDirectory = directory;
            StandardFiles = new[] { standardDefinitionV11Path, standardDefinitionV101Path, standardUnitDefinitionV11Path };
        }

        /// <summary>
        /// Reads every IODD (*.xml) of the catalog folder; a file that is no IODD is listed in
        /// Problems and skipped.
        /// </summary>
        public void Load()
        {
            Devices.Clear();
            Problems.Clear();
            if (!Directory.Exists(CatalogDirectory)) return;
            foreach (var file in Directory.GetFiles(CatalogDirectory, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    Devices.AddRange(DevicesOf(LoadIodd(file)));
                }
                catch (Exception ex) when (ex is InvalidDataException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    Problems.Add($"{Path.GetFileName(file)}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Copies an IODD file, or every file of a zip (folders flattened), into the catalog folder
        /// and reloads it. Each XML file must be an IODD and a zip must hold one; otherwise
        /// InvalidDataException is thrown and nothing is copied.
        /// </summary>
        public void Import(string path)
        {
            var staging = Path.Combine(Path.GetTempPath(), "IoddImport-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(staging);
            try
            {
                if (string.Equals(Path.GetExtension(path), ".zip", StringComparison.OrdinalIgnoreCase))
                {
                    using (var zip = ZipFile.OpenRead(path))
                    {
                        foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0))
                            entry.ExtractToFile(Path.Combine(staging, entry.Name), true);
                    }
                }
                else
                {
                    File.Copy(path, Path.Combine(staging, Path.GetFileName(path)));
                }

                var iodds = Directory.GetFiles(staging, "*.xml");
                if (iodds.Length == 0)
                    throw new InvalidDataException($"{Path.GetFileName(path)} holds no IODD file.");
                foreach (var file in iodds) LoadIodd(file);

                Directory.CreateDirectory(CatalogDirectory);
                foreach (var file in Directory.GetFiles(staging))
                    File.Copy(file, Path.Combine(CatalogDirectory, Path.GetFileName(file)), true);
            }
            finally
            {
                Directory.Delete(staging, true);
            }
            Load();
        }

        /// <summary>
        /// The device of the vendor and device id: the variant with the product id is preferred,
        /// then an IODD of the version. Null when no IODD has both ids.
        /// </summary>
        public CatalogDevice_t Find(ushort vendorId, uint deviceId, string productId, IODDVersion version)
        {
            return Devices.Where(d => d.VendorId == vendorId && d.DeviceId == deviceId)
                .OrderByDescending(d => d.ProductId == productId)
                .ThenByDescending(d => d.IoddVersion == version)
                .FirstOrDefault();
        }

        internal IOLinkDeviceDescriptionBase_t LoadIodd(string file) => IOLinkDeviceDescriptionBase_t.Load(file, StandardFiles[0], StandardFiles[1], StandardFiles[2]);

        IEnumerable<CatalogDevice_t> DevicesOf(IOLinkDeviceDescriptionBase_t iodd)
        {
            var connections = (iodd.GenericCommNetworkProfile as CommNetworkProfile_t)?.TransportLayers.PhysicalLayer.Connections;
            foreach (var variant in iodd.DeviceIdentity.DeviceVariants)
            {
                // A connection without product references serves every variant.
                var connection = connections?.FirstOrDefault(c => c.ProductRefs.Contains(variant.ProductId))
                    ?? connections?.FirstOrDefault(c => c.ProductRefs.Count == 0);
                yield return new CatalogDevice_t
                {
                    Iodd = iodd,
                    Variant = variant,
                    Connection = connection,
                    VendorLogoPath = ImagePath(iodd.DeviceIdentity.VendorLogo),
                    DeviceSymbolPath = ImagePath(variant.DeviceSymbol),
                    ConnectionSymbolPath = ImagePath(connection?.ConnectionSymbol)
                };
            }
        }

        string ImagePath(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var path = Path.Combine(CatalogDirectory, Path.GetFileName(name));
            return File.Exists(path) ? path : null;
        }
    }
}

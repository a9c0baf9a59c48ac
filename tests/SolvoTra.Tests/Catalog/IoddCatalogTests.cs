/*
 * Tests the IODD catalog inside a temporary root that belongs to one test instance. Each test
 * writes its source files under that root and imports them into a catalog whose IODD folder also
 * lies there, then checks what Find returns. NewCatalog gives each catalog the standard definition
 * files shipped beside the test binaries. A second catalog created over the same folder and loaded
 * sees what the first one imported. Dispose deletes the whole root after each test.
 */
using System;
using System.IO;
using System.IO.Compression;
using SolvoTra.IODDCatalogWpf.Models;
using SolvoTra.IOLink.IODD.Types;
using Xunit;

namespace SolvoTra.Tests.Catalog
{
    /// <summary>
    /// The IODD catalog's folder: importing IODD files and zips, reading the folder, and finding
    /// the device a port reports.
    /// </summary>
    public sealed class IoddCatalogTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix gives every test instance its own root, so no two instances share files;
        /// Dispose removes it recursively.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "CatalogTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The other IODDs are derived from this text by string replacement, so each replaced
        /// attribute text must appear in the data file exactly as written.
        /// </summary>
        readonly string _sensor = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Iodd", "Data", "TestSensor-IODD1.1.xml"));

        static string Standard(string name) => Path.Combine(AppContext.BaseDirectory, "Standards", name);

        /// <summary>
        /// The catalog folder is _root/IODD and is not created here; the refusal test relies on it
        /// still not existing after a failed import.
        /// </summary>
        IoddCatalog_t NewCatalog() => new IoddCatalog_t(Path.Combine(_root, "IODD"), Standard("IODD-StandardDefinitions1.1.xml"),
            Standard("IODD-StandardDefinitions1.0.1.xml"), Standard("IODD-StandardUnitDefinitions1.1.xml"));

        /// <summary>
        /// The root is created on demand because Import needs a real source path.
        /// </summary>
        string Source(string name, string text)
        {
            Directory.CreateDirectory(_root);
            var path = Path.Combine(_root, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void ImportedIoddsAreFoundByTheirIdsInTheFolder()
        {
            var catalog = NewCatalog();
            catalog.Import(Source("TestSensor-IODD1.1.xml", _sensor));
            // The second IODD keeps device id 0x1234 but has vendor 999, and TS-200 is renamed
            // OT-7, so Find must tell the two apart by vendor and product id.
            catalog.Import(Source("Other-IODD1.1.xml", _sensor.Replace("vendorId=\"888\"", "vendorId=\"999\"").Replace("TS-200", "OT-7")));

            // A fresh catalog that only loads the folder proves that Import copied the files there
            // and did not just hold them in memory.
            var read = NewCatalog();
            read.Load();
            var first = read.Find(888, 0x1234, "TS-100", IODDVersion.Version_1_1);
            var second = read.Find(999, 0x1234, "OT-7", IODDVersion.Version_1_1);
            Assert.Equal(("TestSensor-IODD1.1.xml", "TS-100"), (first.FileName, first.Variant.ProductId));
            Assert.Equal(("Other-IODD1.1.xml", "OT-7"), (second.FileName, second.Variant.ProductId));
            // The IODD's one connection names only TS-100.
            Assert.NotNull(first.Connection);
            Assert.Null(second.Connection);
            // A device id that matches no IODD gives null, even with vendor 888 and a product id
            // that exists.
            Assert.Null(read.Find(888, 0x9999, "TS-200", IODDVersion.Version_1_1));
        }

        [Fact]
        public void ZipIsImportedWithTheImagesItsIoddNames()
        {
            var zip = Path.Combine(_root, "sensor.zip");
            // Only the TS-100 variant gets a deviceSymbol, so TS-200 is expected to have no symbol
            // path.
            var xml = Source("TestSensor-IODD1.1.xml", _sensor.Replace("productId=\"TS-100\"", "productId=\"TS-100\" deviceSymbol=\"TS-pic.png\""));
            // The zip holds both files under sensor/, yet the image is expected directly in
            // CatalogDirectory.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(xml, "sensor/TestSensor-IODD1.1.xml");
                // The image holds only the text "png"; the test checks the path, not the picture.
                archive.CreateEntryFromFile(Source("TS-pic.png", "png"), "sensor/TS-pic.png");
            }

            var catalog = NewCatalog();
            catalog.Import(zip);

            Assert.Equal(Path.Combine(catalog.CatalogDirectory, "TS-pic.png"), catalog.Find(888, 0x1234, "TS-100", IODDVersion.Version_1_1).DeviceSymbolPath);
            Assert.Null(catalog.Find(888, 0x1234, "TS-200", IODDVersion.Version_1_1).DeviceSymbolPath);
        }

        [Fact]
        public void FileThatIsNoIoddIsRefusedAndNotCopied()
        {
            var catalog = NewCatalog();
            Assert.Throws<InvalidDataException>(() => catalog.Import(Source("notes.xml", "<Notes/>")));
            // A refused file leaves no catalog folder behind.
            Assert.False(Directory.Exists(catalog.CatalogDirectory));
        }
    }
}

/*
 * Loads the test sensor's IODD through IOLinkDeviceDescriptionBase_t.Load together with three
 * shipped standard definition files. It checks identity, features, communication profile,
 * variables, ISDU answers, events and errors. LoadTestSensor, Standards and TestSensorPath are
 * internal, so other test classes in the assembly load the same IODD the same way. Each test loads
 * its own instance, so answers set in one test never reach another.
 */
using System;
using System.IO;
using SolvoTra.IOLink.IODD.Datatypes;
using SolvoTra.IOLink.IODD.Types;
using Xunit;

namespace SolvoTra.Tests.Iodd
{
    /// <summary>
    /// Loading the test sensor's IODD with the shipped standard definitions, and the device
    /// information, parameters and events read from it.
    /// </summary>
    public class IoddLoadingTests
    {
        internal static string Standards(string file) => Path.Combine(AppContext.BaseDirectory, "Standards", file);

        internal static readonly string TestSensorPath = Path.Combine(AppContext.BaseDirectory, "Iodd", "Data", "TestSensor-IODD1.1.xml");

        /// <summary>
        /// A null path loads the test sensor. The standards are passed in order: 1.1 definitions,
        /// 1.0.1 definitions, unit definitions.
        /// </summary>
        internal static IOLinkDeviceDescriptionBase_t LoadTestSensor(string path = null) => IOLinkDeviceDescriptionBase_t.Load(
            path ?? TestSensorPath,
            Standards("IODD-StandardDefinitions1.1.xml"), Standards("IODD-StandardDefinitions1.0.1.xml"),
            Standards("IODD-StandardUnitDefinitions1.1.xml"));

        [Fact]
        public void IdentityFeaturesAndCommProfileAreRead()
        {
            var iodd = LoadTestSensor();

            Assert.Equal(888, iodd.DeviceIdentity.VendorId);
            Assert.Equal(0x1234u, iodd.DeviceBasicInfo.DeviceId);
            // ConvertAll keeps the variants in the order the assertion expects.
            Assert.Equal(new[] { "TS-100", "TS-200" }, iodd.DeviceIdentity.DeviceVariants.ConvertAll(v => v.ProductId));
            Assert.Equal("TS-200 distance sensor", iodd.DeviceIdentity.DeviceVariants[1].Name.Value);
            // The release date is expected as a yyyy-MM-dd string.
            Assert.Equal("2024-03-15", iodd.DocumentInfo.ReleaseDateToString());
            Assert.Equal(new ushort[] { 1, 48 }, iodd.Features.ProfileCharacteristic);
            Assert.True(iodd.Features.SupportedAccessLocks.LocalParametrization);
            Assert.False(iodd.Features.SupportedAccessLocks.Parameter);

            // For this 1.1 IODD, DeviceBasicInfo is expected to be the concrete DeviceBasicInfo_t.
            var basic = Assert.IsType<DeviceBasicInfo_t>(iodd.DeviceBasicInfo);
            Assert.Equal(IODDVersion.Version_1_1, basic.IoddVersion);
            Assert.True(basic.IsduSupported && basic.SioSupported && basic.BlockParameter && basic.DataStorageSupported);
            Assert.Equal(4, basic.ProcessDataInLength);
            Assert.Equal(2300u, basic.MinCycleTime);

            var profile = Assert.IsType<CommNetworkProfile_t>(iodd.GenericCommNetworkProfile);
            Assert.Equal(Bitrate.COM2, profile.TransportLayers.PhysicalLayer.Bitrate);
            Assert.True(profile.CompatibleWith);
            var connection = Assert.Single(profile.TransportLayers.PhysicalLayer.Connections);
            Assert.Equal(ConnectionTypes.M12_4pin, connection.ConnectionType);
            // Wires is zero based, so index 3 is the fourth wire.
            Assert.Equal(WireColor.BK, connection.Wires[3].Color);

            // Standard variables come from the standard definitions, narrowed by the reference.
            var systemCommand = (UInteger_t)iodd.VariableCollection.GetVariable(2).Datatype;
            // Index 2 is expected to offer only 128 and 130 as single values.
            Assert.Equal(new[] { "128", "130" }, systemCommand.SingleValues.ConvertAll(sv => sv.Value));
            // Index 16 yields a formatted value without any ISDU answer having been set.
            Assert.Equal("Test Vendor", iodd.VariableCollection.GetVariable(16).Datatype.GetFormattedValue());
        }

        [Fact]
        public void ReadAnswerIsStoredAndWriteDataEncoded()
        {
            var iodd = LoadTestSensor();
            var config = iodd.VariableCollection.GetVariable(66);

            // A read at subindex 0 fills the whole record. 0x07 becomes Filter 7 and 0x01 becomes
            // Invert true. 0xFE becomes Offset -2, since 0xFE read as a signed byte is 254-256.
            iodd.SetIsduAnswer(66, 0, IsduResponse.Read, new byte[] { 0x07, 0x01, 0xFE }, 0, 0);
            Assert.Equal("Filter: 7; Invert: true; Offset: -2", config.Datatype.GetFormattedValue());

            // One item answered by subindex, then the record encoded back for a write.
            iodd.SetIsduAnswer(66, 3, IsduResponse.Read, new byte[] { 0x05 }, 0, 0);
            // Only Offset, subindex 3, takes 0x05; Filter 07 and Invert 01 stay as the earlier
            // answer left them.
            Assert.Equal(new byte[] { 0x07, 0x01, 0x05 }, config.GetRawData());

            // An error answer keeps the value and records the codes.
            iodd.SetIsduAnswer(66, 0, IsduResponse.ReadError, null, 0x80, 0x11);
            // The last argument becomes AdditionalCode.
            Assert.Equal(0x11, config.AdditionalCode);
            // Four bytes for this three-byte record are refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => iodd.SetIsduAnswer(66, 0, IsduResponse.Read, new byte[4], 0, 0));
        }

        [Fact]
        public void StandardAndDeviceEventsAndErrorsAreNamed()
        {
            var iodd = LoadTestSensor();

            // A standard code and a device-specific code, 36000, are both resolved by GetEvent;
            // the device event also carries a description.
            Assert.Equal("Device temperature over-run", iodd.GetEvent(0x4210).Name.Value);
            Assert.Equal("Lens dirty", iodd.GetEvent(36000).Name.Value);
            Assert.Equal("Clean the lens", iodd.GetEvent(36000).Description.Value);
            Assert.Equal(2, iodd.EventCollection.Events.Count);
            // A code that nothing defines gives null, not an exception.
            Assert.Null(iodd.GetEvent(0x1234));
            // GetError looks up by the pair of error code and additional code.
            Assert.Equal("Inconsistent parameter set", iodd.GetError(0x80, 0x41).Name.Value);
        }

        [Fact]
        public void FileThatIsNotAnIoddIsRefused()
        {
            // The first file is XML but no IODD, the second is no XML at all; both must give
            // InvalidDataException, even with null standard paths.
            var notIodd = Standards("IOLinkProfiles.xml");
            var notXml = Path.Combine(AppContext.BaseDirectory, "SolvoTra.Tests.dll");

            Assert.Throws<InvalidDataException>(() => IOLinkDeviceDescriptionBase_t.Load(notIodd, null, null, null));
            Assert.Throws<InvalidDataException>(() => IOLinkDeviceDescriptionBase_t.Load(notXml, null, null, null));
        }
    }
}

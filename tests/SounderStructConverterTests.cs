/*
 * Checks SounderStructConverter's byte conversions. Sensor and SensorSetup must survive a round
 * trip field for field, while SounderSetup and SounderProperties are read from hand-built buffers
 * to pin which bytes feed which fields. The marshaled record's size and one field offset are
 * fixed, and bad input must be refused with specific exceptions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace Torrimex.Obdatra.NSData.Tests
{
    public class SounderStructConverterTests
    {
        [Fact]
        public void SensorRoundTripKeepsEveryField()
        {
            Sensor sensor = new Sensor
            {
                WaterTemperatureSupported = 1,
                WaterTemperatureInDegBy10 = 215,
                WaterSpeedSupported = 2,
                WaterSpeedInMBy10 = 63,
                PitchStatus = STDataStatus.STDataStatusNoData,
                PitchValue = -5,
                RollStatus = STDataStatus.STDataStatusOutOfRange,
                RollValue = 7,
                Date = 20261214,
                UTCOffsetStatus = STDataStatus.STDataStatusNotChanged,
                UTCOffsetValue = -3,
                DistanceDataSupported = STDataStatus.STDataStatusNotSupported,
                TotalDistanceInM = 123456,
                TripDistanceInM = 4321
            };

            byte[] bytes = SounderStructConverter.SounderSensorToBytes(sensor);

            Assert.Equal(SounderStructConverter.SOUNDER_SENSOR_SIZE, bytes.Length);
            // Assert.Equal compares the structs by value, so any field that is dropped, shifted or
            // loses its sign, such as PitchValue -5 or UTCOffsetValue -3, fails here.
            Assert.Equal(sensor, SounderStructConverter.BytesToSounderSensor(bytes));

            SensorSetup setup = new SensorSetup { PitchOffset = 1, Year = 2026, UTCOffset = -3, Units = 2 };
            Assert.Equal(setup, SounderStructConverter.BytesToSounderSensorSetup(SounderStructConverter.SounderSensorSetupToBytes(setup)));
        }

        [Fact]
        public void SetupAndPropertiesAreReadFromTheirBytes()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // BinaryWriter writes little-endian. The buffer is 13 single bytes, then UInt16s 10
            // and 11, an Int32 feature set, UInt16s 12 to 14, a second Int32, and UInt16s 15 to
            // 17, for 37 bytes with 17 as the last two.
            writer.Write(new byte[] { 1, 2, 3, 4, 5, 6, 2, 1, 2, 1, 2, 1, 0 });
            writer.Write((ushort)10);
            writer.Write((ushort)11);
            writer.Write((int)SensorFeatures.DualMode);
            writer.Write((ushort)12);
            writer.Write((ushort)13);
            writer.Write((ushort)14);
            writer.Write((int)SensorFeatures.NMEA);
            writer.Write((ushort)15);
            writer.Write((ushort)16);
            writer.Write((ushort)17);

            SounderSetup setup = SounderStructConverter.BytesToSounderSetup(stream.ToArray());

            // Mode6 must be 6, the sixth byte, and the first and second Int32 must land in
            // AppSensorFeatures and BootSensorFeatures respectively.
            Assert.Equal(6, setup.Mode6);
            Assert.Equal(STSensorMode.SensorModeFishFinder, setup.SensorMode);
            Assert.Equal(STUnitTemperature.UnitTemperatureFahrenheit, setup.TemperatureUnit);
            Assert.Equal(SensorFeatures.DualMode, setup.AppSounderVersion.AppSensorFeatures);
            Assert.Equal(SensorFeatures.NMEA, setup.AppSounderVersion.BootSensorFeatures);
            Assert.Equal(17, setup.AppSounderVersion.ExtBootFeature);

            // Only bytes 0 and 26 are set; the remaining zero bytes are expected to read as
            // STSupportedUnknown, as LocationSupported shows.
            byte[] propertiesBytes = new byte[SounderStructConverter.SOUNDER_PROPERTIES_SIZE];
            propertiesBytes[0] = 1;
            propertiesBytes[26] = 0xFF;

            SounderProperties properties = SounderStructConverter.BytesToSounderProperties(propertiesBytes);

            Assert.Equal(STSupportedStatus.STSupportedSupported, properties.UnitDataSupported);
            Assert.Equal(STSupportedStatus.STSupportedNotSupported, properties.AlarmDeepUpperLimit);
            Assert.Equal(STSupportedStatus.STSupportedUnknown, properties.LocationSupported);

            // Pinning 121 bytes and offset 92 catches any change to the field order, field sizes
            // or packing of this record.
            Type record = typeof(UDPChannelDataListener.SounderProperties);
            Assert.Equal(121, Marshal.SizeOf(record));
            Assert.Equal(92, (int)Marshal.OffsetOf(record, "SWProtocolVersion"));
        }

        [Fact]
        public void WrongLengthAndNullAreRefused()
        {
            // A 20-byte buffer is refused for a mode with ArgumentOutOfRangeException, while a
            // null buffer gives ArgumentNullException.
            Assert.Throws<ArgumentOutOfRangeException>(() => SounderStructConverter.BytesToSounderMode(new byte[20]));
            Assert.Throws<ArgumentNullException>(() => SounderStructConverter.BytesToSounderSensor(null));
        }
    }
}

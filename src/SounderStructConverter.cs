using System;
using System.Runtime.InteropServices;

namespace Torrimex.Obdatra.NSData
{
    // Assume all settings pages are byte alignment is 1
    /////////////////////////////////////////////////////
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct SounderVersion
    {
        /// <summary>
        /// Sequential layout with Pack = 1 places fields back to back in declaration order with no
        /// padding, and multi-byte fields are read in host byte order without swapping. Reordering,
        /// adding or retyping a field shifts every later offset in the received bytes.
        /// </summary>
        public UInt16 AppLowVersionNr;
        public UInt16 AppHighVersionNr;
        /// <summary>
        /// SensorFeatures declares no underlying type, so it is an int and takes four bytes here,
        /// unlike the one-byte ST enums used elsewhere.
        /// </summary>
        public SensorFeatures AppSensorFeatures;
        public UInt16 AppSubversionNr;
        public UInt16 BootLowVersionNr;
        public UInt16 BootHighVersionNr;
        public SensorFeatures BootSensorFeatures;
        public UInt16 BootSubversionNr;
        public UInt16 ExtBootSubVersionNr;
        public UInt16 ExtBootFeature;
    }

    /// <summary>
    /// Values combine as bits in AppSensorFeatures and BootSensorFeatures, and no name uses the low
    /// four bits. There is no Flags attribute, so ToString on a combination prints a number, not
    /// names.
    /// </summary>
    public enum SensorFeatures
    {
        None = 0,
        MultipleSonars = 0x0010,		// more than one sounder sensor type can be used
        ExtDepth = 0x0020,		// extended (deep depth) support
        DepthScale = 0x0040,		// depth scale support
        SonarLock = 0x0080,		// sonar lock support
        BottomLock = 0x0100,		// bottom locking support
        DSM = 0x0200,		// deep scan mode support
        SourceMode2 = 0x0400,		// source mode 2 support (sources)
        DualMode = 0x0800,		// dual source mode (sources)
        NMEA = 0x1000,		// NMEA message requested (sources)
        SingleSysModule = 0x2000,		// single system module without main board (onboard only)
        FlashUpdate = 0x4000,		// loader supports update flash in system
        BoundaryScale = 0x8000		// Use extended boundary scale
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct SounderSetup
    {
        public byte Mode1;
        public byte Mode2;
        public byte Mode3;
        public byte Mode4;
        public byte Mode5;
        public byte Mode6;
        /// <summary>
        /// Each ST enum here is byte-backed and takes exactly one byte. A byte outside the named
        /// members still loads and keeps its raw value.
        /// </summary>
        public STSensorMode SensorMode;
        public STDepthUnit DepthUnit;

        public STMasterSource MasterSource;

        public STUnitDistance DistanceUnit;
        public STUnitSpeed SpeedUnit;
        public STUnitTemperature TemperatureUnit;
        public byte Reserved1;

        /// <summary>
        /// Laid out inline after Reserved1. Its four-byte SensorFeatures fields count toward this
        /// structure's width.
        /// </summary>
        public SounderVersion AppSounderVersion;
    }

    public enum STSensorMode : byte
    {
        SensorModeNormal = 0,
        SensorModeChart = 1,
        SensorModeFishFinder = 2,
        SensorMode32Colours = 3
    }

    public enum STDepthUnit : byte
    {
        DepthUnitMetric = 0,
        DepthUnitImperial = 1,
        DepthUnitBritish = 2
    }

    public enum STMasterSource : byte
    {
        MasterSourceExternal = 0,
        MasterSourceInternal = 1,
        MasterSourceFrequency = 2
    }

    public enum STUnitDistance : byte
    {
        UnitDistanceStatueMiles = 0,
        UnitDistanceNauticalMiles = 1,
        UnitDistanceKilometres = 2
    }

    public enum STUnitSpeed : byte
    {
        UnitSpeedMPH = 0,
        UnitSpeedkn = 1,
        UnitSpeedkmh = 2
    }

    public enum STUnitTemperature : byte
    {
        UnitTemperatureCelsius = 0,
        UnitTemperatureFahrenheit = 1
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct SounderMode
    {
        public STDepthStatus DepthStatus;
        public UInt16 DepthValue;		// depth value
        public STMode SonarState;
        public STSourceType SourceType;
        /// <summary>
        /// Read but not used. It is two bytes wide, so removing it would move BottomDepth and every
        /// field after it.
        /// </summary>
        public UInt16 Reserved1;

        public UInt16 BottomDepth;
        public UInt16 MinBottomDepth;
        public UInt16 MaxBottomDepth;
        public UInt16 GainIndex;

        public UInt16 AlarmDepth;
    }

    public enum STDepthStatus : byte
    {
        STDepthStatusValid = 0,
        STDepthStatusBelowMinDepth = 1,
        STDepthStatusExceedsRange = 2,
        STDepthStatusInvalid = 3,
        STDepthStatusNoPing = 4
    }

    public enum STMode : byte
    {
        Off = 0,
        Standby = 1,
        On = 2
    }
    public enum STSourceType : byte
    {
        SourceTypeNone = 0,    // master source disabled
        SourceTypeExternal = 1,    // external master source
        SourceTypeLow = 2,    // low master source
        SourceTypeMedium = 3,    // medium master source
        SourceTypeHigh = 4,    // high master source
        SourceTypeDual = 5,    // dual master source has been set
        SourceTypeMisc = 6,
        SourceTypeOnboard = 7     // onboard master source has been set. This comes after SourceTypeMisc, then Frequency and Range will be used.
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct SounderProperties
    {
        public STSupportedStatus UnitDataSupported;

        public STSupportedStatus DepthStatus;
        public STSupportedStatus DepthValue;
        public STSupportedStatus SonarState;
        public STSupportedStatus SourceType;

        public STSupportedStatus AlarmDepthStatus;
        public STSupportedStatus AlarmDepthLowerLimit;
        public STSupportedStatus AlarmDepthUpperLimit;
        public STSupportedStatus AlarmProperties;

        public STSupportedStatus GeneralDataSupported;

        public STSupportedStatus MasterSourceSupported;

        public STSupportedStatus BottomLockSupported;
        public STSupportedStatus SonarLockSupported;

        public STSupportedStatus LockSupported20_80_50;
        public STSupportedStatus LockSupport100;

        public STSupportedStatus DepthOffsetSupported;

        public STSupportedStatus EventsSupported;

        public STSupportedStatus GeneralDataSupported2;

        public STSupportedStatus SecondaryUnitType;
        public STSupportedStatus DepthScaleModeSupported;
        public STSupportedStatus BoundaryScaleSupport;
        public STSupportedStatus SecondarySourceType;
        public STSupportedStatus DepthScaleIncrement;
        public STSupportedStatus GainScaleSupported;

        public STSupportedStatus AlarmDeepLowerLimit;
        public STSupportedStatus AlarmDeepUpperLimit;

        public STSupportedStatus LocationSupported;
    }


    /// <summary>
    /// 0xFF reads as unknown, which is distinct from 0, not supported. Any other byte still loads
    /// unchanged.
    /// </summary>
    public enum STSupportedStatus : byte
    {
        STSupportedNotSupported = 0,
        STSupportedSupported = 1,
        STSupportedUnknown = 0xFF
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct Sensor
    {
        /// <summary>
        /// UDPChannelSounderDataPacket treats 0 in this byte as valid and any other value as not
        /// valid, the same convention as STDataStatusValid.
        /// </summary>
        public byte WaterTemperatureSupported;
        public UInt16 WaterTemperatureInDegBy10;
        public byte WaterSpeedSupported;
        public UInt16 WaterSpeedInMBy10;
        public STDataStatus PitchStatus;
        public sbyte PitchValue; // sign char
        public STDataStatus RollStatus;
        public sbyte RollValue; // sign char
        public UInt32 Date;
        public STDataStatus UTCOffsetStatus;
        public sbyte UTCOffsetValue; // signed char
        /// <summary>
        /// One status covers both TotalDistanceInM and TripDistanceInM.
        /// </summary>
        public STDataStatus DistanceDataSupported;
        public UInt32 TotalDistanceInM;
        public UInt32 TripDistanceInM;
    }

    public enum STDataStatus : byte
    {
        STDataStatusValid = 0,
        STDataStatusNotSupported = 1,
        STDataStatusNoData = 2,
        STDataStatusOutOfRange = 3,
        STDataStatusNotChanged = 4
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct SensorSetup
    {
        public byte PitchOffset; // signed char
        public byte RollOffset; // signed char
        public byte NLat;
        public byte SMLon;
        public byte WLon;
        public byte Hour;
        public byte Min;
        public byte Sec;
        public UInt16 Year;
        public byte Month;
        public sbyte UTCOffset; // signed char
        public byte Units;
    }

    [Flags]
    public enum STGPSTime
    {
        GPSTimeZero = 0,
        /// <summary>
        /// Shares the value 0 with GPSTimeZero, so UTC is the absence of bit 0x01 rather than a bit
        /// of its own. Test through GPSTimeMask.
        /// </summary>
        GPSTimeUTC = 0x00,
        GPSTIMELocalOffset = 0x01,
        GPSTimeMask = 0x01
    }

    [Flags]
    public enum STGPSDate
    {
        GPSDateZero = 0,
        /// <summary>
        /// Shares the value 0 with GPSDateZero, so UTC is the absence of bit 0x02. Test through
        /// GPSDateMask.
        /// </summary>
        GPSDateUTC = 0x00,
        GPSDateLocalOffset = 0x02,
        GPSDateMask = 0x02
    }

    [Flags]
    public enum STGeodeticDatum
    {
        GeodeticWGS84 = 0x00,
        GeodeticAGD84 = 0x02,
        GeodeticNZGD49 = 0x04,
        GeodeticGDAANZ = 0x10,
        /// <summary>
        /// 0x16 covers 0x02, 0x04 and 0x10 and leaves out 0x08, which STGeodeticDecimal uses. WGS84
        /// is the case where none of the masked bits is set.
        /// </summary>
        GeodeticMask = 0x16
    }

    [Flags]
    public enum STGeodeticDecimal
    {
        GeodeticSeconds = 0x00,
        GeodeticDecimal = 0x08
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STScanSonarData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public UInt16 DepthInCentimetres;
        public UInt16 TopPoint; // indicates 'surface'
        public UInt16 BottomPoint; // indicates end of data
        public byte LockBits;
        public UInt16 GainIndex;
        public byte ScaleIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STFishFinderSonarData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public UInt16 DepthInCentimetres;
        public UInt16 TopPoint; // indicates 'surface'
        public UInt16 BottomPoint; // indicates end of data
        public byte LockBits;
        public UInt16 GainIndex;
        public UInt16 FskPts; // Field 5 of Paradigm Sonar Sensor Interface.
        public UInt16 PhPts; // Field 6 of Paradigm Sonar Sensor Interface.
        public UInt16 PlPts; // Field 7 of Paradigm Sonar Sensor Interface.
        public byte ScaleIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STChartSonarData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public UInt16 DepthInCentimetres;
        public UInt16 TopPoint; // indicates 'surface'
        public UInt16 BottomPoint; // indicates end of data
        public byte BottomLock;
        public byte SonarLock;
        public UInt16 GainIndex;
        public byte ScaleIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STChart32SonarData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public UInt16 DepthInCentimetres;
        public UInt16 TopPoint; // indicates 'surface'
        public UInt16 BottomPoint; // indicates end of data
        public byte BottomLock;
        public byte SonarLock;
        public UInt16 GainIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STExtendedChartSonarData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public UInt16 DepthInCentimetres;
        public UInt16 TopPoint; // indicates 'surface'
        public UInt16 BottomPoint; // indicates end of data
        public byte BottomLock;
        public byte SonarLock;
        public UInt16 GainIndex;
        public byte ScaleIndex;
        public UInt16 AlarmValueInCentimetres;
        public byte TickMarking;
        public UInt16 BoundaryUpper;
        public UInt16 BoundaryLower;
        public UInt16 LowerMask;
    }


    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STMainEchoSounderData
    {
        public UInt16 SynchronisationWord; // fixed sync
        public STMainSounderDataID ID; // 32
        /// <summary>
        /// This structure starts with its own SynchronisationWord. The frame therefore carries two
        /// sync words: one at offset 0, and one at offset 4, after the two-byte ID.
        /// </summary>
        public STExtendedChartSonarData TheData; // largest data set of supported sonar types
    }

    /// <summary>
    /// The short backing makes ID exactly two bytes on the wire.
    /// </summary>
    public enum STMainSounderDataID : short
    {
        ModeDataID = 32, // mode data (STModeType)
    }

    // used in the event frame
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 1)]
    public struct STEvent
    {
        /// <summary>
        /// Marshalled as exactly three inline bytes, so SensorType sits at offset 3.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] ID;
        public STEventSensorType SensorType;
    }

    public enum STEventSensorType : byte
    {
        STDualEvent = 0,
        STGlobalEvent,
        STLocalEvent
    }

    // Structure Field Marshalling
    // It is faster to return a structure from unmanaged code than to marshal it field by field. 

    public static class SounderStructConverter
    {

        /// <summary>
        /// Each size constant is the exact byte count the matching BytesTo method accepts. Any
        /// other length throws ArgumentOutOfRangeException before memory is allocated.
        /// </summary>
        public const int SOUNDER_SETUP_SIZE = 37;

        public const int SOUNDER_MODE_SIZE = 17;

        public const int SOUNDER_PROPERTIES_SIZE = 27;

        public const int SOUNDER_SENSOR_SIZE = 25;

        public const int SOUNDER_SENSORSETUP_SIZE = 13;


        /// <summary>
        /// A null or zero-length array throws ArgumentNullException, and any other length besides
        /// SOUNDER_SETUP_SIZE throws ArgumentOutOfRangeException. PtrToStructure builds a managed
        /// copy, which is why the unmanaged block can be freed before returning.
        /// </summary>
        public static SounderSetup BytesToSounderSetup(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new System.ArgumentNullException("SounderStructConvertor", "SounderSetup data is empty.");
            }

            if (data.Length != SOUNDER_SETUP_SIZE)
            {
                throw new System.ArgumentOutOfRangeException("SounderStructConvertor: SounderSetup data length =" + data.Length);
            }

            // 1. Allocate memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SounderSetup)));

            // 2. Copy byte data into unmanaged memory

            Marshal.Copy(data, 0, dataPtr, data.Length);

            // 3. Create a new managed structure with the unmanaged memory block

            object obj = Marshal.PtrToStructure(dataPtr, typeof(SounderSetup));

            //4. Free the unmanaged memory

            Marshal.FreeCoTaskMem(dataPtr);

            return (SounderSetup)obj;
        }


        /// <summary>
        /// Returns Marshal.SizeOf(SounderSetup) bytes in host byte order, SOUNDER_SETUP_SIZE of them,
        /// which BytesToSounderSetup takes back.
        /// </summary>
        public static byte[] SounderSetupToBytes(SounderSetup data) // write to NSData
        {
            // 3. put it into unmanaged memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, dataPtr, true);

            byte[] result = new byte[Marshal.SizeOf(data)];
            Marshal.Copy(dataPtr, result, 0, Marshal.SizeOf(data));

            // 1. Destroy it if you are sure to loose it 
            Marshal.DestroyStructure(dataPtr, typeof(SounderSetup));

            // 2. Free it even if you could reused the pointer after the reference died
            Marshal.FreeCoTaskMem(dataPtr);

            return result;
        }


        /// <summary>
        /// Unlike BytesToSounderSetup, this does not treat a zero-length array as empty. It fails
        /// the length check and throws ArgumentOutOfRangeException instead.
        /// </summary>
        public static SounderMode BytesToSounderMode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("SounderStructConvertor", "Sounder Mode data is empty.");
            }

            if (data.Length != SOUNDER_MODE_SIZE)
            {
                throw new System.ArgumentOutOfRangeException("SounderStructConvertor", "Sounder Mode data has wrong length.");
            }

            // 1. Allocate memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SounderMode)));

            // 2. Copy byte data into unmanaged memory

            Marshal.Copy(data, 0, dataPtr, data.Length);

            // 3. Create a new managed structure with the unmanaged memory block

            object mode = Marshal.PtrToStructure(dataPtr, typeof(SounderMode));

            //4. Free the unmanaged memory

            Marshal.FreeCoTaskMem(dataPtr);

            return (SounderMode)mode;
        }

        /// <summary>
        /// As in BytesToSounderMode, an empty array throws ArgumentOutOfRangeException rather than
        /// ArgumentNullException.
        /// </summary>
        public static SounderProperties BytesToSounderProperties(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("SounderStructConvertor", "Sounder Properties data is empty.");
            }

            if (data.Length != SOUNDER_PROPERTIES_SIZE)
            {
                throw new ArgumentOutOfRangeException("SounderStructConvertor", "Sounder Properties data has wrong length.");
            }

            // 1. Allocate memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SounderProperties)));

            // 2. Copy byte data into unmanaged memory

            Marshal.Copy(data, 0, dataPtr, data.Length);

            // 3. Create a new managed structure with the unmanaged memory block

            object properties = Marshal.PtrToStructure(dataPtr, typeof(SounderProperties));

            //4. Free the unmanaged memory

            Marshal.FreeCoTaskMem(dataPtr);

            return (SounderProperties)properties;
        }

        /// <summary>
        /// Used for SensorMessage payloads. Either exception propagates out of the
        /// UDPChannelSounderDataPacket constructor.
        /// </summary>
        public static Sensor BytesToSounderSensor(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException("SounderStructConvertor", "SounderSensor data is empty.");
            }

            if (data.Length != SOUNDER_SENSOR_SIZE)
            {
                throw new ArgumentOutOfRangeException("SounderStructConvertor: SounderSensor data length =" + data.Length);
            }

            // 1. Allocate memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(Sensor)));

            // 2. Copy byte data into unmanaged memory

            Marshal.Copy(data, 0, dataPtr, data.Length);

            // 3. Create a new managed structure with the unmanaged memory block

            object obj = Marshal.PtrToStructure(dataPtr, typeof(Sensor));

            //4. Free the unmanaged memory

            Marshal.FreeCoTaskMem(dataPtr);

            return (Sensor)obj;
        }

        /// <summary>
        /// Output length is Marshal.SizeOf(Sensor), SOUNDER_SENSOR_SIZE, in host byte order, which
        /// BytesToSounderSensor accepts back.
        /// </summary>
        public static byte[] SounderSensorToBytes(Sensor data) // write to NSData
        {
            // 3. put it into unmanaged memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, dataPtr, true);

            byte[] result = new byte[Marshal.SizeOf(data)];
            Marshal.Copy(dataPtr, result, 0, Marshal.SizeOf(data));

            // 1. Destroy it if you are sure to loose it 
            Marshal.DestroyStructure(dataPtr, typeof(Sensor));

            // 2. Free it even if you could reused the pointer after the reference died
            Marshal.FreeCoTaskMem(dataPtr);

            return result;
        }


        /// <summary>
        /// Null or empty input throws ArgumentNullException, and any length besides
        /// SOUNDER_SENSORSETUP_SIZE throws ArgumentOutOfRangeException.
        /// </summary>
        public static SensorSetup BytesToSounderSensorSetup(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new System.ArgumentNullException("SounderStructConvertor", "SounderSensorSetup data is empty.");
            }

            if (data.Length != SOUNDER_SENSORSETUP_SIZE)
            {
                throw new System.ArgumentOutOfRangeException("SounderStructConvertor: SounderSensorSetup data length =" + data.Length);
            }

            // 1. Allocate memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(SensorSetup)));

            // 2. Copy byte data into unmanaged memory

            Marshal.Copy(data, 0, dataPtr, data.Length);

            // 3. Create a new managed structure with the unmanaged memory block

            object obj = Marshal.PtrToStructure(dataPtr, typeof(SensorSetup));

            //4. Free the unmanaged memory

            Marshal.FreeCoTaskMem(dataPtr);

            return (SensorSetup)obj;
        }

        /// <summary>
        /// Output length is Marshal.SizeOf(SensorSetup), which is SOUNDER_SENSORSETUP_SIZE.
        /// </summary>
        public static byte[] SounderSensorSetupToBytes(SensorSetup data) //write to UDP packet
        {
            // 3. put it into unmanaged memory
            System.IntPtr dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(data));
            Marshal.StructureToPtr(data, dataPtr, true);

            byte[] result = new byte[Marshal.SizeOf(data)];
            Marshal.Copy(dataPtr, result, 0, Marshal.SizeOf(data));

            // 1. Destroy it if you are sure to loose it 
            Marshal.DestroyStructure(dataPtr, typeof(SensorSetup));

            // 2. Free it even if you could reused the pointer after the reference died
            Marshal.FreeCoTaskMem(dataPtr);

            return result;
        }

    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Torrimex.Toolkit.ExceptionManagement;

using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.Common;
using ns = System.Net.Sockets;


namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// A parsed packet exposes its readings only as a list of state variables.
    /// </summary>
    public interface IUDPChannelDataPacket
    {
        IList<UDPStateVariableData> StateVariables { get; }     // this is read only
    }

    [Obfuscation(Feature = "renaming")]
    public enum DistanceDataSupportedEnum : byte
    {
        // from the Signal Processing Data Format document
        NotSupported = 0x0,
        Supported = 0x1
    }

    [Obfuscation(Feature = "renaming")]
    public enum SounderDataMessagesEnum : byte
    {
        // from the Signal Processing Data Format document
        ModeMessage = 0x0,
        SensorMessage = 0x1
    }

    [Obfuscation(Feature = "renaming")]
    public enum UDPStateVariableState
    {
        Valid = 0,
        NotValid = 1
    }

    // State Structures

    [StructLayout(LayoutKind.Explicit)]
    public struct SounderMode
    {
        /// <summary>
        /// Explicit offsets fix the layout to match the packed binary record, four bytes per Int32
        /// or Int32-based enum.
        /// </summary>
        [FieldOffset(0)]
        public Int32 Reserved;

        [FieldOffset(4)]
        public SonarStateEnum SonarState;

        [FieldOffset(8)]
        public DepthStatusEnum DepthStatus;
        // used when DepthStatus==valid 
        [FieldOffset(12)]
        public Int32 DepthValue;
        [FieldOffset(16)]
        public SourceTypeEnum SourceType;
    }

    #region 64 Byte Structure

    // Sequential with Pack = 1 gives the same offsets as the byte record; explicit offsets would put
    // the array references at 28 and 60, which a 64-bit process refuses to load.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SounderProperties
    {
        public Int32 Reserved;

        // Device
        public Int32 DeviceID;
        public Int32 GWRevision;
        public Int32 DriverRevisionMajor;
        public Int32 DriverRevisionManor;

        // Software
        // save if you wish, but refetch when 32 required
        // -> Software Build Date, up to 32 chars
        // -> Software Build Time, up to 32 chars
        // -> Software Rev Major.Manor
        public Int32 SWRevisionMajor;
        public Int32 SWRevisionManor;
        /// <summary>
        /// The build date and time are fixed 32-byte arrays, so fields after them start at 28 + 32
        /// = 60 and 60 + 32 = 92.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SWBuildDate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SWBuildTime;

        public Int32 SWProtocolVersion;

        // Sounder
        public Int32 SonarID;

        // Sounder Version
        public Int32 MaxRangeInCm;
        public Int32 ActualLowFrequencyInKHz;
        public Int32 ActualHighFrequencyInKHz;
        public byte SonarDetailsSupported;
        /// <summary>
        /// SonarDetailsSupported is a single byte at 112, so SonarVersion starts unaligned at 113
        /// and SonarFIFOSize at 117.
        /// </summary>
        public Int32 SonarVersion;
        public Int32 SonarFIFOSize;
    }
    #endregion 64 Byte Structure

    #region 128 Byte Structure (SUPER!)

    [StructLayout(LayoutKind.Explicit)]
    public struct SounderSetup
    {
        [FieldOffset(0)]
        public Int32 Reserved;

        [FieldOffset(4)]
        public Int32 RangeValue;
        [FieldOffset(8)]
        public FrequencyEnum Frequency;
        [FieldOffset(12)]
        public InterferenceFilterEnum InterferenceFilter;

        [FieldOffset(16)]
        public PulsePowerEnum PulsePower;
        [FieldOffset(20)]
        public PulseLengthEnum PulseLength;
        [FieldOffset(24)]
        // only relevant when PulseLength = UseCustom
        public Int32 PulseWidth;

        [FieldOffset(28)]
        public NoiseFilterEnum NoiseFilter;

        [FieldOffset(32)]
        public ReceiverFilterEnum ReceiverFilter;

        [FieldOffset(36)]
        public FishFilterEnum FishFilter;
        [FieldOffset(40)]
        public FishSensitivityEnum FishSensitivity;

        // bool doesnt appear to marshall out correctly, causing problems
        [FieldOffset(44)]
        public Byte AutoRange;
    }
    #endregion 128  Byte Structure

    // This is the updated sensor data structure
    [StructLayout(LayoutKind.Explicit)]
    public struct Sensor
    {
        [FieldOffset(0)]
        public Int16 Reserved;

        [FieldOffset(2)]
        public Byte WaterTemperatureSupported;
        /// <summary>
        /// Each Supported flag is one byte, so the following Int32 starts unaligned, e.g. at 3
        /// after the flag at 2.
        /// </summary>
        [FieldOffset(3)]
        public Int32 WaterTemperatureInDegBy10;

        [FieldOffset(7)]
        public Byte WaterSpeedSupported;
        [FieldOffset(8)]
        public Int32 WaterSpeedInMBy10;

        [FieldOffset(12)]
        public DistanceDataSupportedEnum DistanceDataSupported;
        /// <summary>
        /// The enum is byte-sized, so this distance starts at 13 and the trip distance at 13 + 4 =
        /// 17.
        /// </summary>
        [FieldOffset(13)]
        public Int32 TotalDistanceInM;
        [FieldOffset(17)]
        public Int32 TripDistanceInM;
    }

    // This is the updated sensor setup structure
    [StructLayout(LayoutKind.Explicit)]
    public struct SensorSetup
    {
        [FieldOffset(0)]
        public Byte Reserved;

        /// <summary>
        /// Offset 1 is left unused after the one-byte Reserved field, so the first Int32 starts at
        /// 2.
        /// </summary>
        [FieldOffset(2)]
        public Int32 SpeedCalibration;
        [FieldOffset(6)]
        public Int32 SpeedDampingFactor;
        [FieldOffset(10)]
        public Int32 WaterTemperatureOffset;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct FuelInfo
    {
        [FieldOffset(0)]
        public Int32 Used;
        [FieldOffset(4)]
        public Int32 TankSize;
        [FieldOffset(8)]
        public Int32 Remaining;
        [FieldOffset(12)]
        public Int32 Flow;
    }
}

/*
 * Turns one raw sounder message into a list of named state variables, each with a value string and
 * a valid flag. The constructor stores the message type, creates an empty list and decodes at
 * once, so the list is complete as soon as construction ends. A mode message adds three entries
 * (DepthBelowTransducer, SonarState, SourceType) and a sensor message adds four (WaterTemperature,
 * WaterSpeed, TotalDistance, TripDistance), in that order. Any other message type leaves the list
 * empty. The byte layout is handled by SounderStructConverter.
 */
using System;
using System.Collections.Generic;
using Torrimex.Obdatra.NSData;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    internal class UDPChannelSounderDataPacket
    {
        private SounderDataMessagesEnum _MessageType;
        private IList<UDPStateVariableData> _StateVariables;

        /// <summary>
        /// Hands out the list itself, not a copy, so anything a caller adds or removes changes this
        /// packet's contents.
        /// </summary>
        public IList<UDPStateVariableData> StateVariables
        {
            get
            {
                return _StateVariables;
            }
        }

        internal UDPChannelSounderDataPacket(SounderDataMessagesEnum type, Byte[] packet)
        {
            _MessageType = type;
            _StateVariables = new List<UDPStateVariableData>();
            Initialise(packet);
        }

        private void Initialise(Byte[] data)
        {
            UDPStateVariableData stateVariable;
            string stateVariableName = string.Empty, stateVariableValue = string.Empty;
            UDPStateVariableState stateVariableState = UDPStateVariableState.NotValid;

            // Null data throws before the message type is looked at, so this happens even for a
            // type that would decode nothing.
            if (data == null)
            {
                throw new ArgumentNullException("Sounder data is empty.");
            }

            switch (_MessageType)
            {
                case SounderDataMessagesEnum.ModeMessage:

                    NSData.SounderMode sounderMode = SounderStructConverter.BytesToSounderMode(data);

                    stateVariableName = "DepthBelowTransducer";
                    stateVariableValue = sounderMode.DepthValue.ToString();
                    // The depth value is always reported. It is marked Valid only when DepthStatus
                    // is exactly STDepthStatusValid; any other status gives NotValid.
                    stateVariableState = sounderMode.DepthStatus == STDepthStatus.STDepthStatusValid ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    stateVariableName = "SonarState";
                    stateVariableValue = sounderMode.SonarState.ToString();
                    // SonarState and SourceType carry no status of their own and are always marked
                    // Valid.
                    stateVariableState = UDPStateVariableState.Valid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    stateVariableName = "SourceType";
                    stateVariableValue = sounderMode.SourceType.ToString();
                    stateVariableState = UDPStateVariableState.Valid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    break;

                case SounderDataMessagesEnum.SensorMessage:

                    NSData.Sensor sensor = SounderStructConverter.BytesToSounderSensor(data);

                    stateVariableName = "WaterTemperature";
                    // The raw field goes out as text with no scaling, so a reading of 215 becomes
                    // the value "215".
                    stateVariableValue = sensor.WaterTemperatureInDegBy10.ToString();
                    // A supported flag of 0 gives Valid and any other value gives NotValid; the
                    // same test is used for the speed flag below.
                    stateVariableState = sensor.WaterTemperatureSupported == 0 ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    stateVariableName = "WaterSpeed";
                    stateVariableValue = sensor.WaterSpeedInMBy10.ToString();
                    stateVariableState = sensor.WaterSpeedSupported == 0 ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    stateVariableName = "TotalDistance";
                    stateVariableValue = sensor.TotalDistanceInM.ToString();
                    // TotalDistance and TripDistance share the DistanceDataSupported flag, so they
                    // are always both Valid or both NotValid.
                    stateVariableState = sensor.DistanceDataSupported == 0 ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    stateVariableName = "TripDistance";
                    stateVariableValue = sensor.TripDistanceInM.ToString();
                    stateVariableState = sensor.DistanceDataSupported == 0 ? UDPStateVariableState.Valid : UDPStateVariableState.NotValid;
                    stateVariable = new UDPStateVariableData(stateVariableName, stateVariableValue, stateVariableState);
                    _StateVariables.Add(stateVariable);

                    break;
                // An unknown message type adds no entries and raises no error.
                default:
                    break;
            }
        }
    }
}

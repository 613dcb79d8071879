namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// Overview: Struct to contain the UDP channel state variable.
    /// </summary>
    public struct UDPStateVariableData
    {
        /// <summary>
        /// Can be any arbitrary string - usually only defined for state variable channel.
        /// </summary>
        public string UDPStateVariableName;
        /// <summary>
        /// Any string value.
        /// </summary>
        public string UDPStateVariableValue;
        /// <summary>
        /// Invalid or valid.
        /// </summary>
        public UDPStateVariableState UDPStateVariableState;

        /// <summary>
        /// Plain value holder; a default instance has null name and value.
        /// </summary>
        public UDPStateVariableData(string udpStateVariableName, string udpStateVariableValue, UDPStateVariableState udpStateVariableState)
        {
            UDPStateVariableName = udpStateVariableName;
            UDPStateVariableValue = udpStateVariableValue;
            UDPStateVariableState = udpStateVariableState;
        }

        public override string ToString()
        {
            // Example: name "Depth", value "12", Valid gives "Depth=12 Valid".
            return string.Format( "{0}={1} {2}", UDPStateVariableName, UDPStateVariableValue, UDPStateVariableState.ToString() );
        }
    }
}

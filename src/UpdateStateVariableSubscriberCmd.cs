/*
 * Wraps one state variable record as a command whose Execute hands it to the listener instance's
 * UpdateStateVariables and returns null.
 */
namespace Torrimex.Obdatra.UDPChannelDataListener
{
    class UpdateStateVariableSubscriberCmd : Torrimex.Obdatra.CommandQueue.ICommand
    {
        private UDPStateVariableData _Data;

        internal UpdateStateVariableSubscriberCmd(UDPStateVariableData data)
        {
            _Data = data;
        }

        public object Execute()
        {
            UDPChannelDataListener.Instance.UpdateStateVariables(_Data);
            return null;
        }
    }
}

using System;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// Static pass-through to the single UDPChannelDataListener instance, which is fetched when
    /// this class is first used.
    /// </summary>
    public class UDPChannelDataListenerFacade
    {
        private static UDPChannelDataListener _ChannelDataListener = UDPChannelDataListener.Instance;
        public static bool AllowPublish = true;
        public static bool AllowSubscribe = true;
        public static bool AllowUnsubscribe = true;

        /// <summary>
        /// Subscribe to a state variable provided by this channel
        /// </summary>
        /// <param name="subscriber">The subscriber object</param>
        /// <param name="stateVariableName">The name of the state variable to subscribe to</param>
        public static void Subscribe(object subscriber, string stateVariableName)
        {
            // When AllowSubscribe is false the request is dropped without error and nothing is
            // recorded. A later Subscribe is needed once it is re-enabled.
            if (AllowSubscribe)
            {
                _ChannelDataListener.Subscribe(subscriber, stateVariableName);
            }
        }

        /// <summary>
        /// Subscribe to state variables provided by this channel
        /// </summary>
        /// <param name="subscriber">The subscriber object</param>
        /// <param name="stateVariableName1">The name of the 1st state variable to subscribe to</param>
        /// <param name="stateVariableName2">The name of the 2nd state variable to subscribe to</param>
        public static void Subscribe(object subscriber, string stateVariableName1, string stateVariableName2)
        {
            if (AllowSubscribe)
            {
                _ChannelDataListener.Subscribe(subscriber, stateVariableName1, stateVariableName2);
            }
        }

        /// <summary>
        /// Unsubscribe from all variables
        /// </summary>
        /// <param name="subscriber">The subscriber object</param>
        public static void Unsubscribe(object subscriber)
        {
            // Dropped without error when AllowUnsubscribe is false, so the subscriber stays
            // registered.
            if (AllowUnsubscribe)
            {
                _ChannelDataListener.Unsubscribe(subscriber);
            }
        }

        /// <summary>
        /// Shuts dow the singleton listener
        /// </summary>
        public static void Shutdown()
        {
            // Shutdown and SendUDPRequestGet ignore the Allow flags.
            _ChannelDataListener.Shutdown();
        }

        public static void SendUDPRequestGet()
        {
            _ChannelDataListener.SendUDPRequestGet();
        }
    }
}

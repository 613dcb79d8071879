namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// Overview: This class is a facade for UDPChannelSounderDataListener
    /// </summary>
    public class UDPChannelSounderDataListenerFacade
    {
        #region |  Variables  |
        /// <summary>
        /// Resolving Instance here runs the listener's static constructor, which opens sockets and
        /// starts threads, on first use of this facade.
        /// </summary>
        private static UDPChannelSounderDataListener _ChannelDataListener = UDPChannelSounderDataListener.Instance;
        /// <summary>
        /// Nothing shown reads this flag; unlike AllowSubscribe it gates no call here.
        /// </summary>
        public static bool AllowPublish = true;
        /// <summary>
        /// Allows/disallows calls to <see cref="UDPChannelSounderDataListenerFacade.Subscribe"/>. If <c>set</c> to <c>false</c>, 
        /// calls to <see cref="UDPChannelSounderDataListenerFacade.Subscribe"/> will not result in any action.
        /// </summary>
        public static bool AllowSubscribe = true;
        /// <summary>
        /// Allows/disallows calls to <see cref="UDPChannelSounderDataListenerFacade.Unsubscribe"/>. If <c>set</c> to <c>false</c>, 
        /// calls to <see cref="UDPChannelSounderDataListenerFacade.Unsubscribe"/> will not result in any action.
        /// </summary>
        public static bool AllowUnsubscribe = true;
        #endregion

        #region |  Static Methods  |
        /// <summary>
        /// Convenience wrapper around UDPChannelSounderDataListener.Instance.Subscribe(object subscriber, string stateVariableName)
        /// </summary>
        public static void Subscribe( object subscriber, string stateVariableName )
        {
            // When disabled the call is silently dropped, so no duplicate-subscriber exception is
            // raised either.
            if (AllowSubscribe)
            {
                _ChannelDataListener.Subscribe( subscriber, stateVariableName );
            }
        }

        /// <summary>
        /// Convenience wrapper around UDPChannelSounderDataListener.Instance.Unsubscribe(object subscriber)
        /// </summary>
        public static void Unsubscribe( object subscriber )
        {
            if (AllowUnsubscribe)
            {
                _ChannelDataListener.Unsubscribe( subscriber );
            }
        }

        /// <summary>
        /// Convenience wrapper around UDPChannelSounderDataListener.Instance.Shutdown()
        /// </summary>
        public static void Shutdown()
        {
            // Shutdown, SendUDPRequestGet and the other wrappers have no Allow flag and always
            // forward.
            _ChannelDataListener.Shutdown();
        }

        /// <summary>
        /// Convenience wrapper around UDPChannelSounderDataListener.Instance.SendUDPRequestGet()
        /// </summary>
        public static void SendUDPRequestGet()
        {
            _ChannelDataListener.SendUDPRequestGet();
        }
        #endregion

        #region |  Constructors  |
        public UDPChannelSounderDataListenerFacade()
        {
        }
        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Timers;

using Torrimex.Toolkit.ExceptionManagement;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.TraceLoggingFilters;


namespace Torrimex.Obdatra.UDPChannelDataListener
{

    /// <summary>
    /// Overview: This class listens for UDP messages interested objects.
    /// </summary>
    public class UDPChannelSounderDataListener
    {
        #region |  Constants   |

        /// <summary>
        /// Packet types are read from the first two bytes; these two are the only types handled,
        /// any other is dropped.
        /// </summary>
        private const int _STATE_MODE = 50177; //Mode message state packet type - aTMode
        private const int _STATE_SENSOR = 50192; //Sensor state packet type - aTSensor

        #endregion

        #region                |  Variables      |

        /// <summary>
        /// IP address where Sender is sending data to
        /// </summary>
        private string _AddressToReceiveData;

        /// <summary>
        /// UDP Port number where sender is sending data to
        /// </summary>
        private int _PortToReceiveData;

        /// <summary>
        /// IP address where requests are sent to
        /// </summary>
        private string _AddressToSendData;

        /// <summary>
        /// UDP Port number where requests are sent to
        /// </summary>
        private int _PortToSendData;

        /// <summary>
        /// Indicate whether config data are already initialised.
        /// </summary>
        private bool _Initialised = false;

        private static UDPChannelSounderDataListener _Instance;
        public static Torrimex.Obdatra.Logging.TraceLogFilter TraceLogFilter = TraceLogFilters.UDPChannelSounderDataListener;
        private IDictionary _Subscriptions;
        private IDictionary _LastReceivedEvents;
        private ArrayList _SubscriberList;
        private UdpClient _UdpClient;

        private class QueuedMessage
        {
            public readonly SounderDataMessagesEnum MessageType;
            public readonly byte[] MessagePayload;
            public readonly DateTime CreationTime;
            public QueuedMessage(SounderDataMessagesEnum messageType, byte[] messagePayload)
            {
                MessageType = messageType;
                MessagePayload = messagePayload;
                CreationTime = DateTime.Now;
            }
        }

        private static Queue _ReceivedEventQueue = new Queue();
        private static AutoResetEvent _ReceivedEventQueueWaitHandle = new AutoResetEvent(false);
        private object _EnabledLock = new object();

        /// <summary>
        /// Run timer to watch server.
        /// </summary>
        private System.Timers.Timer _WatchServer;

        /// <summary>
        /// Indicate time when watchdog packet has been received.
        /// </summary>
        DateTime _LastServerWatchDogReceivedTime;

        /// <summary>
        /// Keeps track of received data from UDP server.
        /// </summary>
        long _LastReceivedDataTicks;

        /// <summary>
        /// The thread to use to listen to incoming data from UDP server.
        /// </summary>
        private Thread _UdpListenerThread;

        /// <summary>
        /// The thread to use to process incoming events.
        /// </summary>
        private Thread _ReceivedEventHandlerThread;

        /// <summary>
        /// Used to track enabled/disabled state.
        /// </summary>
        private bool _Enabled;

        
        /// <summary>
        /// Mode payloads must be exactly 17 bytes after the 2-byte type; the last accepted payload
        /// is kept for change detection.
        /// </summary>
        private byte[] _PrevModeData = new byte[NSData.SounderStructConverter.SOUNDER_MODE_SIZE];

        /// <summary>
        /// 25 Bytes Sensor data - PC config in data added
        /// </summary>
        private byte[] _PrevSensorData = new byte[NSData.SounderStructConverter.SOUNDER_SENSOR_SIZE];
        #endregion

        #region  |  Constructors   |

        /// <summary>
        /// Registers the singleton as InProgress during construction and Initialised after, so the
        /// registry can spot re-entrant creation.
        /// </summary>
        static UDPChannelSounderDataListener()
        {
            Debug.Assert( SingletonRegistry.GetInstantiationState( MethodBase.GetCurrentMethod().DeclaringType ) ==
                InstantiationState.Shutdown );
            SingletonRegistry.SetInstantiationState( MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.InProgress );
            _Instance = new UDPChannelSounderDataListener();
            SingletonRegistry.SetInstantiationState( MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Initialised );
        }

        private UDPChannelSounderDataListener()
        {
            _Subscriptions = new HybridDictionary();
            _LastReceivedEvents = new HybridDictionary();
            _SubscriberList = new ArrayList();
            // Set before the threads are started, so each finds it true when it reaches its loop.
            _Enabled = true;
            // The handler thread starts before the network hooks, so it is waiting before any
            // packet can be enqueued.
            StartReceivedEventHandlerThread();
            _NetworkAvailabilityHandler = NetworkAvailabilityHandler.Instance;
            _NetworkAvailabilityHandler.NetworkAvailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler( HandleNetworkAvailable );
            _NetworkAvailabilityHandler.NetworkUnavailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler( HandleNetworkUnavailable );
            if (_NetworkAvailabilityHandler.IsNetworkAvailable)
            {
                // The available event may already have fired, so the current state is checked once
                // here.
                HandleNetworkAvailable();
            }
        }

        #endregion

        #region  |  Methods        |

        #region **Connection/Disconnection**
        /// <summary>
        /// This will be invoked when a network connection is available.
        /// </summary>
        private void HandleNetworkAvailable()
        {
            StartUdpClientThread();
        }

        /// <summary>
        /// This will be invoked when a network connection is lost.
        /// </summary>
        private void HandleNetworkUnavailable()
        {
            ShutdownUdpClientThread();
        }

        private void StartUdpClientThread()
        {
            // Settings are read only once; later reconnects reuse the same addresses even if the
            // simulate mode changes.
            if (!_Initialised)
            {
                GetConfigSettings();
            }
            // Guards against a second listener when network-available is raised repeatedly.
            if (_UdpListenerThread == null)
            {
                _UdpListenerThread = new Thread( UDPListenerThread );
                _UdpListenerThread.Name = "UDPChannelSounderDataListenerThread";
                _UdpListenerThread.IsBackground = true;
                _UdpListenerThread.Priority = ThreadPriority.AboveNormal;
                _UdpListenerThread.Start();
                // Asks the sounder for current state right after the listener starts so
                // subscribers are filled without waiting for a change.
                SendUDPRequestGet();

                StartWatchServer();
            }
        }

        private void ShutdownUdpClientThread()
        {
            // The watchdog stops first so it does not flag the sounder unavailable or send
            // requests while the socket closes.
            StopWatchServer();
            if (_UdpListenerThread != null)
            {
                CloseUdpClient();
                ThreadKiller.Kill( ref _UdpListenerThread );
            }
            _UdpListenerThread = null;
        }

        /// <summary>
        /// This method starts a separate thread on which the incoming messages will be processed.
        /// </summary>
        private void StartReceivedEventHandlerThread()
        {
            if (_ReceivedEventHandlerThread == null)
            {
                _ReceivedEventHandlerThread = new Thread( ReceivedEventHandlerThread );
                _ReceivedEventHandlerThread.Name = "UDPChannelDataListenerThread";
                _ReceivedEventHandlerThread.IsBackground = true;
                _ReceivedEventHandlerThread.Start();
            }
        }
        #endregion

        #region **Thread methods
        /// <summary>
        /// The UDPChannelSounderDataListener UDPListenerThread thread
        /// </summary>
        private void UDPListenerThread()
        {
            //debug code to help link thread id to thread name
            Torrimex.Obdatra.Common.ThreadMonitor.LogThreadID(Thread.CurrentThread);

            // Unset address settings or a failed bind end the thread through the catches below.
            try
            {
                // Only used as the ref argument to Receive, which overwrites it with each sender's
                // address.
                IPEndPoint endpoint = new IPEndPoint( IPAddress.Parse( _AddressToReceiveData ), _PortToReceiveData );

                _UdpClient = new UdpClient();
                // ReuseAddress lets other processes on this machine bind the same port for the same
                // multicast stream.
                _UdpClient.Client.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1 );

                _UdpClient.Client.Bind( new IPEndPoint( IPAddress.Any, _PortToReceiveData ) );
                try
                {
                    _UdpClient.JoinMulticastGroup( IPAddress.Parse( _AddressToReceiveData ), AppSettingsHelper.ChannelDataListenerMulticastTTL );
                }
                catch
                {
                    //if failed to join multicast group, that's not the end - we still can get the messages over unicast               
                }
                _LastReceivedDataTicks = 0; 
                TraceLogFilter.WriteLine( TraceLevel.Info, "Starting UDPChannelSounderDataListener UDPListenerThread" );

                while (_Enabled)
                {
                    // Blocks until a datagram arrives; closing the client from another thread ends
                    // the wait with an exception caught below.
                    byte[] data;
                    try
                    {
                        data = _UdpClient.Receive( ref endpoint );
                    }
                    catch (SocketException)
                    {
                        // A receive error leaves the socket bound, so listening goes on; a closed
                        // or cleared client throws another exception and ends the thread.
                        continue;
                    }
                    TraceLogFilter.WriteLine( TraceLevel.Verbose, "UDP message length {0}", data.Length );
                    EnqueueReceivedEventMessage(data);
                }
            }
            catch (ThreadInterruptedException)
            {
                CloseUdpClient();
                return;
            }
			catch (ThreadAbortException)
			{
                CloseUdpClient();
                return;
			}
			catch
			{
			}
			CloseUdpClient();
		}

        private void CloseUdpClient()
        {
            // Callable from both the listener thread and shutdown, so it tolerates having run
            // already.
            if (_UdpClient == null)
            {
                return;
            }
			try
			{
                _UdpClient.DropMulticastGroup( IPAddress.Parse( _AddressToReceiveData ) );
			}
			catch
			{
			}
			try
			{
                if (_UdpClient != null)
                {
                    _UdpClient.Close();
				}
			}
			catch
			{
			}
			_UdpClient = null;
		}

       private void EnqueueReceivedEventMessage(byte[] packet)
        {
            lock (_ReceivedEventQueue)
            {
                bool IsDifferent = false;           //indicate whether data have changed
                // A packet of 2 bytes or less has a type but no payload and is ignored. Example: a
                // 19-byte packet gives a 17-byte payload.
                byte[] messagePayload = (packet.Length > 2) ? new byte[packet.Length - 2] : null;

                // check message length
                // return if we have received empty message
                if (messagePayload == null)
                {
                    return;
                }

                Buffer.BlockCopy(packet, 2, messagePayload, 0, packet.Length - 2);

                // Get the packet type
                int iPacketType = BitConverter.ToInt16( packet, 0 ) & 0xffff;

                SounderDataMessagesEnum messageType = SounderDataMessagesEnum.ModeMessage;

                switch (iPacketType)
                {
                    case _STATE_MODE:

                        messageType = SounderDataMessagesEnum.ModeMessage;

                        //Remember latest time we received data from server.
                        _LastServerWatchDogReceivedTime = DateTime.Now;

                        _LastReceivedDataTicks = DateTime.Now.Ticks;

                        // A wrong-length mode packet still counted as alive above, but is not
                        // queued.
                        if (messagePayload.Length != _PrevModeData.Length)
                        {
                            TraceLogFilter.WriteLine(TraceLevel.Error, "UDP Sounder Mode Data length ={0} is wrong", messagePayload.Length);
                            break;
                        }

                        TraceLogFilter.WriteLine(TraceLevel.Verbose, "UDP Sounder Mode Data length {0}", messagePayload.Length);

                        //look for first difference in messages
                        for (int i = 0; i < messagePayload.Length; i++)
                        {
                            // Unchanged mode packets are dropped here, so subscribers see only
                            // changes. The all-zero initial buffer means an all-zero first packet
                            // is never delivered.
                            if (messagePayload[i] != _PrevModeData[i])
                            {
                                IsDifferent = true;
                                break;
                            }
                        }

                        if (IsDifferent)
                        {//update previous data values
                            Buffer.BlockCopy(messagePayload, 0, _PrevModeData, 0, messagePayload.Length);

                            //queue a new message to ensure the data is processed
                            _ReceivedEventQueue.Enqueue( new QueuedMessage( messageType, messagePayload ) );
                            _ReceivedEventQueueWaitHandle.Set();      // signal the other thread
                        }
                        break;

                    case _STATE_SENSOR:

                        messageType = SounderDataMessagesEnum.SensorMessage;

                        _LastReceivedDataTicks = DateTime.Now.Ticks;

                        // Sensor payloads must be exactly 25 bytes; unlike mode data they are
                        // queued every time, changed or not.
                        if (messagePayload.Length != _PrevSensorData.Length)
                        {
                            TraceLogFilter.WriteLine(TraceLevel.Error, "UDP Sounder Sensor Data length ={0} is wrong", messagePayload.Length);
                            break;
                        }

                        TraceLogFilter.WriteLine(TraceLevel.Verbose, "UDP Sounder Sensor Data length {0}", messagePayload.Length);

                        //update previous data values
                        Buffer.BlockCopy(messagePayload, 0, _PrevSensorData, 0, messagePayload.Length);

                        //queue a new message to ensure the data is processed
                        _ReceivedEventQueue.Enqueue(new QueuedMessage(messageType, messagePayload));

                        _ReceivedEventQueueWaitHandle.Set();      // signal the other thread
                        break;
                }
            }
        }

        private QueuedMessage DequeueReceivedMessage()
        {
            lock (_ReceivedEventQueue)
            {
                if (_ReceivedEventQueue.Count == 0)
                {
                    return null;
                }
                else
                {
                    return (QueuedMessage)_ReceivedEventQueue.Dequeue();
                }
            }
        }

        /// <summary>
        /// The UDPChannelDataListener ReceivedEventHandlerThread thread
        /// </summary>
        private void ReceivedEventHandlerThread()
        {
            //debug code to help link thread id to thread name
            Torrimex.Obdatra.Common.ThreadMonitor.LogThreadID(Thread.CurrentThread);

             TraceLogFilter.WriteLine( TraceLevel.Info, "Starting UDPChannelSounderDataListener ReceivedEventHandlerThread" );
            try
            {
                while (_Enabled)
                {
                    // Wait for UDP packet to be delivered from UDPListenerThread.
                    _ReceivedEventQueueWaitHandle.WaitOne();
                    QueuedMessage qm;
                    while ((qm = DequeueReceivedMessage()) != null)
                    {
                        try
                        {
                            byte[] packetData = qm.MessagePayload;
                            SounderDataMessagesEnum packetType = qm.MessageType;
                            if (packetData != null)
                            {
                                bool subscriptionExists = false;
                                // Holding the lock while parsing and notifying keeps Subscribe and
                                // Unsubscribe from changing the lists during delivery; handlers
                                // run with the lock held.
                                lock (_Subscriptions)
                                {
                                    //Parse the packet data and fill the property
                                    UDPChannelSounderDataPacket sounderPacket = new UDPChannelSounderDataPacket(packetType, packetData);
                                    foreach (UDPStateVariableData item in sounderPacket.StateVariables)
                                    {
                                        subscriptionExists = _Subscriptions.Contains( item.UDPStateVariableName );
                                        if (subscriptionExists)
                                        {
                                            // Minimise the period that you have the lock
                                            UpdateStateVariables( item );
                                        }
                                    }
                                }
                            }
                        }
                        catch (ThreadInterruptedException)
                        {
                            //Application is being shut down
                            return;
                        }
						catch (ThreadAbortException)
						{
							return;
						}
						catch (Exception ex)
                        {
                            // A failure in one packet or subscriber is published and the loop
                            // carries on with the next message.
                            ExceptionManager.Publish( ex );
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
            {
                ExceptionManager.Publish( ex );
            }
        }

        /// <summary>
        /// Caller must hold the _Subscriptions lock; the per-name list is iterated without taking
        /// it.
        /// </summary>
        internal void UpdateStateVariables(UDPStateVariableData data)
        {
            ArrayList entry = _Subscriptions[data.UDPStateVariableName] as ArrayList;
            if (entry == null)
            {
                return;
            }
            foreach (UDPChannelDataListenerSubscription subscription in entry)
            {
                object subscriber = subscription.Subscriber;
                if (subscriber != null && subscription.Method != null)
                {
                    // Handlers get (listener, data); a subscriber without an
                    // OnUDPStateVariableChanged method has a null Method and is skipped.
                    InvokeEventHandler( subscription, subscriber, new object[]{this, data} );
                }
            }
        }

        public void Shutdown()
        {
            lock (_EnabledLock)
            {
                // Order matters: _Enabled is cleared before threads are killed so their loops do
                // not restart work.
                SingletonRegistry.SetInstantiationState( MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.ShutdownInProgress );
                TraceLogFilter.WriteLine( TraceLevel.Info, "UDPChannelSounderListener has been shutdowned." );
                _Enabled = false;
                ShutdownUdpClientThread();
                ThreadKiller.Kill(ref _ReceivedEventHandlerThread);
            }
        }
        #endregion

        #region **Public Methods**

        #region     SendUDPRequestGet
        /// <summary>
        /// Send UDP request GET only through interested subscribers.
        /// </summary>
        internal void SendUDPRequestGet()
        {
            // Any send failure, including unset address settings, is swallowed; the watchdog
            // retries every 5 seconds.
            try
            {
                IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse(_AddressToSendData), _PortToSendData);

                using (UdpClient sender = new UdpClient())
                {
                    byte[] data;

                    data = new byte[2];

                    // Only the two low bytes of each request code are sent, little-endian,
                    // matching the 2-byte type header of received packets.
                    Buffer.BlockCopy(BitConverter.GetBytes(49666), 0, data, 0, 2);
                    sender.Send(data, data.Length, endpoint);

                    data = new byte[2];

                    Buffer.BlockCopy(BitConverter.GetBytes(49674), 0, data, 0, 2);
                    sender.Send(data, data.Length, endpoint);

                    sender.Close();
                }
            }
            catch (Exception)
            { }
        }
        #endregion

        #region      void Subscribe (object subscriber, string stateVariableName)

        /// <summary>
        /// This method allows other classes to subscribe to particular state variables
        /// </summary>
        /// <param name="subscriber">Object requesting the subscription</param>
        /// <param name="stateVariableName">Name of state variable that the subscriber wants to receive updates for</param>
        public void Subscribe(object subscriber, string stateVariableName)
        {
            if (subscriber == null)
            {
                throw new ArgumentException( "subscriber is null", "subscriber" );
            }

            // One object may subscribe only once in total, so it can follow a single state
            // variable name.
            if (_SubscriberList.Contains( subscriber ))
            {
                throw new ApplicationException( subscriber + " is already subscribed" );
            }

            _SubscriberList.Add( subscriber );
            Type type = subscriber.GetType();
            // The handler is looked up by name, public or not; null is stored when no such method
            // exists, and such a subscription is skipped on delivery.
            MethodInfo onEvent = type.GetMethod( "OnUDPStateVariableChanged", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );

            try
            {
                lock (_Subscriptions)
                {
                    ArrayList variableSubscriptions = _Subscriptions[stateVariableName] as ArrayList;

                    // Lazily create a new collection to hold the individual subscribers
                    if (variableSubscriptions == null)
                    {
                        _Subscriptions[stateVariableName] = variableSubscriptions = new ArrayList();
                    }

                    UDPChannelDataListenerSubscription subscription = new UDPChannelDataListenerSubscription( onEvent, subscriber );

                    // Add the interested subscriber into the subscribers collection to get all future state variable updates
                    variableSubscriptions.Add( subscription );
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish( ex );
                // Rethrowing with throw ex resets the stack trace; the subscriber stays in
                // _SubscriberList even though no subscription was added.
                throw ex;
            }
        }
        #endregion

        #region     void Unsubscribe (object subscriber)

        /// <summary>
        /// This method allows subscribers to unsubscribe
        /// </summary>
        /// <param name="subscriber"></param>
        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentException( "subscriber is null", "subscriber" );
            }
            lock (_Subscriptions)
            {
                foreach (DictionaryEntry item in _Subscriptions)
                {
                    ArrayList toBeRemoved = null;
                    ArrayList subscriptions = item.Value as ArrayList;
                    foreach (UDPChannelDataListenerSubscription subscription in subscriptions)
                    {
                        // Entries with a null subscriber are purged along with the requested one.
                        if (subscription.Subscriber == null || subscription.Subscriber == subscriber)
                        {
                            if (toBeRemoved == null)
                            {
                                toBeRemoved = new ArrayList();
                            }
                            toBeRemoved.Add( subscription );
                        }
                    }
                    if (toBeRemoved != null)
                    {
                        // Removals are collected first because an ArrayList cannot change while it
                        // is enumerated.
                        foreach (UDPChannelDataListenerSubscription subscriptionToRemove in toBeRemoved)
                        {
                            subscriptions.Remove( subscriptionToRemove );
                        }
                    }
                }
            }
            // Emptied lists stay in _Subscriptions, so their names still get NotValid updates on
            // loss of the sounder.
            _SubscriberList.Remove( subscriber );
        }

        #endregion

        #region     Singleton Instance

        public static UDPChannelSounderDataListener Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return _Instance;
            }
        }
        #endregion

        #endregion


        private void InvokeEventHandler(UDPChannelDataListenerSubscription subscription, object subscriber, object[] parameters)
        {
            subscription.Method.Invoke( subscriber, parameters );
        }

        #region ** Watchdog methods**

        /// <summary>
        /// The UDPChannelDataListener StartWatchServer thread.;
        /// This will start a timer to count every 5s.
        /// </summary>
        private void StartWatchServer()
        {
            // Resets the clock so the first tick after a reconnect does not report the sounder
            // lost.
            _LastServerWatchDogReceivedTime = DateTime.Now;
            _IsAvailable = true;

            if (_WatchServer == null)
            {
                _WatchServer = new System.Timers.Timer();
                _WatchServer.Interval = 5000;       //set timer to 5 seconds

                _WatchServer.Elapsed += new ElapsedEventHandler(_WatchServer_Elapsed);
                _WatchServer.Start();
            }
        }

        /// <summary>
        /// Handles the Elapsed event of the _WatchServer control.
        /// It will check the current timer if no response from server for 5s.        
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        void _WatchServer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_WatchServer == null)
            {
                return;
            }
            // Stopped during the check and restarted in finally, so ticks never overlap even if
            // the request blocks.
            lock (_WatchServer)
            {
                try
                {
                    _WatchServer.Stop();

                    SendUDPRequestGet();

                    DateTime currentTime = DateTime.Now;
                    TimeSpan timeDifference = currentTime - _LastServerWatchDogReceivedTime;

                    // More than 5 seconds without a mode packet flags the sounder unavailable;
                    // this fires again on every later tick until data returns.
                    if (timeDifference.TotalSeconds > 5)
                    {
                        _IsAvailable = false;
                        OnSounderNetworkAvailabilityChanged( this, _IsAvailable );
                    }
                    else if (!_IsAvailable)
                    {
                        _IsAvailable = true;
                        OnSounderNetworkAvailabilityChanged( this, _IsAvailable );
                    }
                }
                catch
                {
                    //Cannot do anything here.
                }
                finally
                {
                    // StopWatchServer may have nulled the timer meanwhile; restarting is skipped
                    // then.
                    if (_WatchServer != null)
                    {
                        _WatchServer.Start();
                    }
                }
            }
        }

        private void StopWatchServer()
        {
            if (_WatchServer == null)
            {
                return;
            }
            _WatchServer.Elapsed -= new ElapsedEventHandler(_WatchServer_Elapsed);
            _WatchServer.Stop();
            _WatchServer = null;
        }
        #endregion

        #region **Event handling***
        /// <summary>
        /// Invoked when TDI availability of network processing data changes.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="available">Indication of whether sounder is available for processing data</param>
        private void OnSounderNetworkAvailabilityChanged(object sender, bool available)
        {
            if (_Subscriptions == null)
            {
                return;
            }
            lock (_Subscriptions)
            {
                // Only loss is broadcast: every subscribed name gets an empty NotValid value.
                // Recovery relies on the next real packets.
                if (!available)
                {
                    UDPStateVariableData data = new UDPStateVariableData();
                    foreach (string stateVariableName in _Subscriptions.Keys)
                    {
                        data.UDPStateVariableName = stateVariableName;
                        data.UDPStateVariableState = UDPStateVariableState.NotValid;
                        data.UDPStateVariableValue = string.Empty;
                        UpdateStateVariables( data );
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Get config settings from DataCache.
        /// </summary>
        private void GetConfigSettings()
        {
            SounderNetworkSettings nwSettings = DataCache.Instance.GetDataSet( typeof( SounderNetworkSettings ) ) as SounderNetworkSettings;
            // With no settings found, addresses stay null and the listener and request calls fail
            // when parsing them.
            if (nwSettings != null)
            {

                SimulateModeEnum currentSimulateMode;
                currentSimulateMode = GlobalProperties.Instance.SimulateMode;
                // Simulate mode switches all four endpoints to their simulator settings together.
                _AddressToReceiveData = currentSimulateMode == SimulateModeEnum.Disabled ?
                    nwSettings.Setting.FindBySettingName("SounderStateAddress").SettingDefaultValue:
                    nwSettings.Setting.FindBySettingName("SimulatorSounderStateAddress").SettingDefaultValue;

                _PortToReceiveData = currentSimulateMode == SimulateModeEnum.Disabled?
                    Convert.ToInt32(nwSettings.Setting.FindBySettingName("SounderStatePort").SettingDefaultValue) : 
                    Convert.ToInt32( nwSettings.Setting.FindBySettingName("SimulatorSounderStatePort").SettingDefaultValue);

                _AddressToSendData = currentSimulateMode == SimulateModeEnum.Disabled ?
                    nwSettings.Setting.FindBySettingName("SounderControlAddress").SettingDefaultValue :
                    nwSettings.Setting.FindBySettingName("SimulatorSounderControlAddress").SettingDefaultValue;

                _PortToSendData = currentSimulateMode == SimulateModeEnum.Disabled?
                    Convert.ToInt32(nwSettings.Setting.FindBySettingName("SounderControlPort").SettingDefaultValue) :
                    Convert.ToInt32( nwSettings.Setting.FindBySettingName("SimulatorSounderControlPort").SettingDefaultValue);
            }
            _Initialised = true;
        }

        public static Torrimex.Obdatra.Common.NetworkAvailabilityHandler _NetworkAvailabilityHandler;
        private bool _IsAvailable = true;
        #endregion
    }
}

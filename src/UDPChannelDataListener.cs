/*
 * Receives UDP multicast datagrams that carry channel data, parses them and passes each named
 * state variable to the objects subscribed to that name. A listener thread reads datagrams and
 * queues them. A second thread drains the queue, builds a UDPChannelDataPacket from each datagram
 * and calls each subscriber's OnUDPStateVariableChanged by reflection. A sender thread sends a
 * Request:Get message to a loopback port at intervals while subscriptions exist. Network
 * availability events start and stop the listener and sender threads, and Shutdown clears _Enabled
 * and stops all three threads.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Security.Permissions;

using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.Common;

using Torrimex.Obdatra.SingletonManagement;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Toolkit.NetworkTools;

using Torrimex.Toolkit.SettingsPanel;
using System.Xml.Serialization;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /// <summary>
    /// This is a singleton.
    /// </summary>
    public class UDPChannelDataListener
    {
        /// <summary>
        /// Created once by the static constructor, so every caller of Instance shares one listener,
        /// its queue and its threads.
        /// </summary>
        static private UDPChannelDataListener _Instance;
        public static UDPChannelDataListener Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _Instance; }
        }

        public static Torrimex.Obdatra.Logging.TraceLogFilter TraceLogFilter = TraceLoggingFilters.TraceLogFilters.UDPChannelDataListener;

        /// <summary>
        /// Maps each state variable name to an ArrayList of subscriptions. It is also the lock for
        /// every read or change of itself and of those lists. Unsubscribe empties lists but never
        /// removes keys, so Count and Contains cover every name that has ever been subscribed.
        /// </summary>
        private IDictionary _Subscriptions;
        private IDictionary _LastReceivedEvents;

        /// <summary>
        /// Holds every object with a live subscription. Either Subscribe overload refuses an object
        /// already here, so a subscriber makes one Subscribe call until it unsubscribes.
        /// </summary>
        ArrayList _SubscriberList;

        /// <summary>
        /// Socket of the listener thread. CloseUdpClient sets it to null, and each start of the
        /// listener thread creates a new one.
        /// </summary>
        UdpClient _UdpClient;

        /// <summary>
        /// Records the instantiating state with SingletonRegistry before the private constructor
        /// runs and the instantiated state after it, so the registry shows whether construction
        /// finished.
        /// </summary>
        static UDPChannelDataListener()
        {
            SingletonRegistry.SetInstantiationState(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Instantiating);

            _Instance = new UDPChannelDataListener();

            SingletonRegistry.SetInstantiationState(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Instantiated);
        }

        /// <summary>
        /// Null unless ShowChannelViewer is true. The handler thread passes its current value into
        /// each UDPChannelDataPacket it builds.
        /// </summary>
        UDPPacketViewer _Viewer;
        /// <summary>
        /// Shared by the listener thread, which enqueues, and the handler thread, which dequeues.
        /// Both take the queue itself as the lock.
        /// </summary>
        private static Queue _ReceivedEventQueue = new Queue();
        /// <summary>
        /// Auto-reset, so several Set calls before one WaitOne release the handler thread only
        /// once. This is why the handler drains the whole queue after each wake-up.
        /// </summary>
        private static AutoResetEvent _ReceivedEventQueueWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Taken only by Shutdown, so concurrent Shutdown calls run one after another.
        /// </summary>
        private object _EnabledLock;

        /// <summary>
        /// Each thread field is null until its Start method runs, and each Start method creates a
        /// thread only when its field is null.
        /// </summary>
        private Thread _UdpListenerThread;
        private Thread _UdpSenderThread;
        private Thread _ReceivedEventHandlerThread;

        /// <summary>
        /// Loop condition of the listener, sender and handler threads. A thread sees the change
        /// only when it next checks the condition, after any blocking call it is in has returned.
        /// </summary>
        private bool _Enabled;
        /// <summary>
        /// Ticks of the last data datagram queued. It is reset to 0 each time the listener thread
        /// starts.
        /// </summary>
        private long _LastReceievedTicks;

        /// <summary>
        /// Indicates whether or not to show the channel viewer.
        /// </summary>
        [SettingAttribute("Channels")]
        public bool ShowChannelViewer
        {
            // True exactly while a viewer form exists.
            get { return (_Viewer == null) ? false : true; }
            set
            {
                // Setting true creates the form on first use and shows it. Setting false hides and
                // disposes the form and clears the field, so packets built afterwards get a null
                // viewer.
                if (value)
                {
                    if (_Viewer == null)
                        _Viewer = new UDPPacketViewer();
                    _Viewer.Show();
                    _Viewer.BringToFront();
                }
                else if (_Viewer != null)
                {
                    _Viewer.Hide();
                    _Viewer.Dispose();
                    _Viewer = null;
                }
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        [System.Security.Permissions.StrongNameIdentityPermissionAttribute(
            System.Security.Permissions.SecurityAction.Demand,
            PublicKey = "00240000048000009400000006020000002400005253413100040000010001006F1F6A" +
                        "263BACCEBA23AA9400DDE9354FE7779BF2CB7B79813971BCD9A66FB23692ACA9BC378" +
                        "6937DBF9FAC296E6C407C4EB3B71DFD8703A10311512639EF1A18B557EC1D8E2984ED" +
                        "A208E4C0D41B8D779552CB4795B0958EDECE2F0969A297CA6DCEA5D1A3DB09FB9CCB0" +
                        "D044BBDA1654CCFFDEBF8EF5A0E0DDB57885F4394C0")]
        UDPChannelDataListener()
        {
            // The collections are created before any thread starts, because the handler thread and
            // the network callbacks can use them at once.
            _Subscriptions = new HybridDictionary();
            _LastReceivedEvents = new HybridDictionary();

            _EnabledLock = new object();

            _SubscriberList = new ArrayList();

            // Set before the threads are started, so each finds it true when it reaches its loop.
            _Enabled = true;

            // Built here and ASCII-encoded when sent. Both the sender thread and SendUDPRequestGet
            // send this same text.
            _RequestGetMessage = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
            _RequestGetMessage += "<NavBridge>\n";
            _RequestGetMessage += "<packet>Request:Get</packet>\n";
            _RequestGetMessage += "</NavBridge>\n";

            // The handler thread starts whatever the network state is. It waits on the queue
            // signal until datagrams arrive.
            this.StartReceivedEventHandlerThread();

            // The handlers are attached before IsNetworkAvailable is checked. If the network is
            // already up, the start is done directly below, since no availability event would
            // report it.
            _NetworkAvailabilityHandler = NetworkAvailabilityHandler.Instance;
            _NetworkAvailabilityHandler.NetworkAvailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler(
                HandleNetworkAvailable);
            _NetworkAvailabilityHandler.NetworkUnavailable += new NetworkAvailabilityHandler.AvailabilityChangedHandler(
                HandleNetworkUnavailable);

            if (_NetworkAvailabilityHandler.IsNetworkAvailable)
                HandleNetworkAvailable();

            SettingsManager.Instance.Register(this);
        }

        /// <summary>
        /// Assigned in the constructor before the network threads start; the sender thread reads it
        /// once.
        /// </summary>
        readonly string _RequestGetMessage;

        public static Torrimex.Obdatra.Common.NetworkAvailabilityHandler _NetworkAvailabilityHandler;

        /// <summary>
        /// Starts the listener and sender threads. Each Start method does nothing when its thread
        /// field is already set.
        /// </summary>
        private void HandleNetworkAvailable()
        {
            StartUdpClientThread();
            StartUdpSendThread();
        }

        /// <summary>
        /// Stops the listener first and the sender second. When the handler still reports the
        /// network as available, the listener is woken by the zero-byte datagram; otherwise its
        /// socket is closed directly.
        /// </summary>
        private void HandleNetworkUnavailable()
        {
            ShutdownUdpClientThread();
            ThreadKiller.Kill(ref _UdpSenderThread);
        }

        /// <summary>
        /// Checks a datagram's source against IPAddressListHelper.IPAddressList. IPAddress.Equals
        /// compares address values, so a match means the source address is in that list.
        /// </summary>
        private bool IsLocalIPAddress(IPAddress ipAddress)
        {
            foreach (IPAddress address in Torrimex.Toolkit.NetworkTools.IPAddressListHelper.IPAddressList)
            {
                if (ipAddress.Equals(address))
                    return true;
            }

            return false;
        }

        private void StartUdpClientThread()
        {
            if (_UdpListenerThread == null)
            {
                _UdpListenerThread = new Thread(new ThreadStart(UDPListenerThread));
                _UdpListenerThread.Name = "UDPChannelDataListenerThread";
                // Background threads do not keep the process alive when it exits.
                _UdpListenerThread.IsBackground = true;
                _UdpListenerThread.Priority = ThreadPriority.AboveNormal;
                _UdpListenerThread.Start();
            }
        }

        private void StartUdpSendThread()
        {
            if (_UdpSenderThread == null)
            {
                _UdpSenderThread = new Thread(new ThreadStart(UDPSenderThread));
                _UdpSenderThread.Name = "UDPChannelDataSenderThread";
                _UdpSenderThread.IsBackground = true;
                _UdpSenderThread.Start();
            }
        }

        private void UDPSenderThread()
        {
            Torrimex.Obdatra.Common.ThreadMonitor.LogThreadID(Thread.CurrentThread);

            // One client is reused for every send and is closed on every way out of the method.
            UdpClient udpClient = new UdpClient();
            
            try
            {
                int retryIntervalMS = AppSettingsHelper.SecondsBetweenUDPRequestGet * 1000;

                IPEndPoint ep = new IPEndPoint(
                    IPAddress.Parse("127.0.0.1"),
                    AppSettingsHelper.UDPChannelDataSenderMulticastPort);

                byte[] buf = Encoding.ASCII.GetBytes(_RequestGetMessage);

                while (_Enabled)
                {
                    bool dataSourcesRegistered = false;
                    // Only the count is read under the lock; the send happens outside it. Because
                    // Unsubscribe leaves keys in place, requests continue once any name has been
                    // subscribed.
                    lock (_Subscriptions)
                    {
                        if (_Subscriptions.Count > 0)
                            dataSourcesRegistered = true;
                        else
                            dataSourcesRegistered = false;
                    }

                    if (dataSourcesRegistered)
                    {
                        udpClient.Send(buf, buf.Length, ep);
                    }

                    // An interrupt during this sleep raises ThreadInterruptedException, which
                    // closes the client and returns.
                    Thread.Sleep(retryIntervalMS);
                }
            }
            catch (ThreadInterruptedException)
            {
                udpClient.Close();
                return;
            }
            catch (ThreadAbortException)
            {
                udpClient.Close();
                return;
            }
            catch
            {
            }

            // Reached after any other exception, or when _Enabled turns false.
            udpClient.Close();
        }

        /// <summary>
        /// A blocked Receive never sees _Enabled. If the network is available, the listener is
        /// woken by a one-byte zero datagram sent to its multicast address and port, and it closes
        /// its own socket when the source is local. Without a network, the socket is closed here
        /// instead, which makes Receive throw. In both cases ThreadKiller is then called on the
        /// thread.
        /// </summary>
        private void ShutdownUdpClientThread()
        {
            if (_UdpListenerThread != null)
            {
                if (NetworkAvailabilityHandler.Instance.IsNetworkAvailable)
                {
                    // If we're abour to drop with network availability then shut down by sending ourselves a message
                    try
                    {
                        byte[] byteBuffer = new byte[] { 0 };

                        IPEndPoint ipEndPoint = new IPEndPoint(AppSettingsHelper.UDPChannelDataListenerMulticastAddress, AppSettingsHelper.UDPChannelDataListenerMulticastPort);

                        UdpClient client = new UdpClient();
                        client.Send(byteBuffer, byteBuffer.Length, ipEndPoint);
                        client.Close();
                        // Short pause so the listener can receive the datagram and close before
                        // ThreadKiller runs.
                        Thread.Sleep(10);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    CloseUdpClient();
                }

                ThreadKiller.Kill(ref _UdpListenerThread);
            }
        }

        private void StartReceivedEventHandlerThread()
        {
            if (_ReceivedEventHandlerThread == null)
            {
                _ReceivedEventHandlerThread = new Thread(new ThreadStart(ReceivedEventHandlerThread));
                // Uses the same name as the listener thread, so the two threads look the same by
                // name in thread lists.
                _ReceivedEventHandlerThread.Name = "UDPChannelDataListenerThread";
                _ReceivedEventHandlerThread.IsBackground = true;
                _ReceivedEventHandlerThread.Start();
            }
        }

        /// <summary>
        /// Shutdown the UDP channel data listener
        /// </summary>
        public void Shutdown()
        {
            // The registry is marked Unloading first. _Enabled is cleared before the threads are
            // stopped, so any loop that gets past its blocking call exits at its next check.
            lock (_EnabledLock)
            {
                SingletonRegistry.SetInstantiationState(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, InstantiationState.Unloading);

                _Enabled = false;
                ShutdownUdpClientThread();
                ThreadKiller.Kill(ref _UdpSenderThread);
                ThreadKiller.Kill(ref _ReceivedEventHandlerThread);
            }
        }

        /// <summary>
        /// Subscribe to a pair of UDP data stream events
        /// </summary>
        /// <param name="subscriber">The class that will use these events</param>
        /// <param name="stateVariableName1">e.g. "Sounder.UnitID"</param>
        /// <param name="stateVariableName2">e.g. "Sounder.UnitCapability"</param>
        public void Subscribe(object subscriber, string stateVariableName1, string stateVariableName2)
        {
            // validate args
            if (subscriber == null)
                throw new ArgumentException("subscriber is null", "subscriber");

            // ArrayList.Contains uses Equals, so an object equal to an existing subscriber is
            // refused as well.
            if (_SubscriberList.Contains(subscriber))
                throw new ApplicationException(subscriber.ToString() + " is already subscribed");

            _SubscriberList.Add(subscriber);

            // see if the subscriber has implemented the event handler
            Type type = subscriber.GetType();
            // The handler is looked up by name and may be null if the subscriber has no such
            // method; the subscription is stored anyway and skipped on delivery.
            MethodInfo eventHandler = type.GetMethod(
                "OnUDPStateVariableChanged",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            // The same subscription object goes into both names' lists, so Unsubscribe removes it
            // from each. If both names are the same string, one list holds it twice and the
            // handler runs twice per reading.
            try
            {
                // add to list via lock
                lock (_Subscriptions)
                {
                    // see if the state variables are there already
                    ArrayList subscribers1 = _Subscriptions[stateVariableName1] as ArrayList;
                    ArrayList subscribers2 = _Subscriptions[stateVariableName2] as ArrayList;

                    // A missing name gets a new list. Its key makes the sender thread start
                    // requesting data on its next pass.
                    if (subscribers1 == null)
                        _Subscriptions[stateVariableName1] = subscribers1 = new ArrayList();

                    if (subscribers2 == null)
                        _Subscriptions[stateVariableName2] = subscribers2 = new ArrayList();

                    UDPChannelDataListenerSubscription subscription = new UDPChannelDataListenerSubscription(
                        eventHandler, subscriber);

                    subscribers1.Add(subscription);
                    subscribers2.Add(subscription);
                }
            }
            catch (Exception ex)
            {
                // The exception is published to ExceptionManager and then thrown on to the caller.
                ExceptionManager.Publish(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Subscribe to a single UDP data stream event
        /// </summary>
        /// <param name="subscriber">The class that will use the event</param>
        /// <param name="stateVariableName">e.g. "Sounder.UnitID"</param>
        public void Subscribe(object subscriber, string stateVariableName)
        {
            // validate args
            if (subscriber == null)
                throw new ArgumentException("subscriber is null", "subscriber");

            if (_SubscriberList.Contains(subscriber))
                throw new ApplicationException(subscriber.ToString() + " is already subscribed");

            _SubscriberList.Add(subscriber);

            // see if the subscriber has implemented the event handler
            Type type = subscriber.GetType();
            MethodInfo eventHandler = type.GetMethod(
                "OnUDPStateVariableChanged",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

            try
            {
                // add to list
                lock (_Subscriptions)
                {
                    // Example: Subscribe(p, "Sounder.UnitID") with no entry yet creates the key
                    // with a list holding p's subscription. A second object subscribing to that
                    // name is added to the same list.
                    ArrayList subscribers = _Subscriptions[stateVariableName] as ArrayList;
                    if (subscribers == null)
                        _Subscriptions[stateVariableName] = subscribers = new ArrayList();

                    UDPChannelDataListenerSubscription subscription = new UDPChannelDataListenerSubscription(
                        eventHandler, subscriber);

                    subscribers.Add(subscription);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unsubscribe all events for the specified subscriber
        /// </summary>
        /// <param name="subscriber">The subscriber</param>
        public void Unsubscribe(object subscriber)
        {
            // validate args
            if (subscriber == null)
                throw new ArgumentException("subscriber is null", "subscriber");

            // remove all quadruplets that have supplied subscriber
            lock (_Subscriptions)
            {
                // Matches are collected first and removed after the inner loop, because removing
                // from an ArrayList during its foreach makes the enumerator throw. Keys are kept
                // even when their list becomes empty.
                foreach (DictionaryEntry entry in _Subscriptions)
                {
                    ArrayList itemsToRemove = null;

                    ArrayList subscribers = entry.Value as ArrayList;
                    foreach (UDPChannelDataListenerSubscription subscription in subscribers)
                    {
                        // If someone has unsubscribed all the parsers will ask the listener to unsubscribe
                        // even if the parsers do not own the subscription.  In the case the subscription
                        // will be null so we must check for that eventuality.
                        if ((subscription.Subscriber == null)
                            || (subscription.Subscriber == subscriber))
                        {
                            if (itemsToRemove == null)
                                itemsToRemove = new ArrayList();
                            itemsToRemove.Add(subscription);
                        }
                    }

                    // delete all items
                    if (itemsToRemove != null)
                    {
                        foreach (UDPChannelDataListenerSubscription subscription in itemsToRemove)
                            subscribers.Remove(subscription);
                    }
                }
            }

            // Removed after the lock is released. Once removed, the object may subscribe again.
            _SubscriberList.Remove(subscriber);
        }

        /// <summary>
        /// Thread to recive data into packets
        /// </summary>
        private void UDPListenerThread()
        {
            Torrimex.Obdatra.Common.ThreadMonitor.LogThreadID(Thread.CurrentThread);

            // Unset address settings or a failed bind end the thread through the catches below.
            try
            {
                // Receive overwrites ipEndPoint with each sender's address, and the stop check
                // below reads that address.
                IPEndPoint ipEndPoint = new IPEndPoint(AppSettingsHelper.UDPChannelDataListenerMulticastAddress, AppSettingsHelper.UDPChannelDataListenerMulticastPort);
                _UdpClient = new UdpClient();
                // ReuseAddress must be set before Bind so that this socket can share the port with
                // other sockets.
                _UdpClient.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.ReuseAddress,
                    1);

                // Binding to IPAddress.Any receives both the multicast traffic and datagrams sent
                // to this port on any local address.
                _UdpClient.Client.Bind(
                    new IPEndPoint(
                        IPAddress.Any,
                        AppSettingsHelper.UDPChannelDataListenerMulticastPort));

                try
                {
                    // A failed join is ignored. The TTL argument applies to multicast sent from
                    // this client.
                    _UdpClient.JoinMulticastGroup(AppSettingsHelper.UDPChannelDataListenerMulticastAddress, AppSettingsHelper.ChannelDataListenerMulticastTTL);
                }
                catch
                {
                }
            
                _LastReceievedTicks = 0;

                TraceLogFilter.WriteLine(TraceLevel.Info, "Starting UDPChannelDataListener UDPListenerThread");

                while (_Enabled)
                {
                    byte[] received;
                    try
                    {
                        received = _UdpClient.Receive(ref ipEndPoint);
                    }
                    catch (SocketException)
                    {
                        // A receive error leaves the socket bound, so listening goes on; a closed
                        // or cleared client throws another exception and ends the thread.
                        continue;
                    }

                    TraceLogFilter.WriteLine(TraceLevel.Verbose, "UDP message length {0}", received.Length);
                    // A single zero byte is the stop datagram from ShutdownUdpClientThread. If it
                    // comes from a source that is not local, it is neither queued nor obeyed.
                    if (received.Length == 1 && received[0] == 0)
                    {
                        // Don't exit when this is not from our own local communication
                        // - someone else on the network has tried to sending message 0
                        if (IsLocalIPAddress(ipEndPoint.Address))
                        {
                            CloseUdpClient();
                            return;
                        }
                    }
                    else
                    {
                        // Queued rather than parsed here, so the loop goes straight back to
                        // Receive. Parsing and delivery happen on the handler thread.
                        EnqueueReceivedEventMessage(received);

                        _LastReceievedTicks = DateTime.Now.Ticks;
                    }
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

            // Any other exception, or _Enabled turning false, ends here with the socket released.
            CloseUdpClient();
        }

        /// <summary>
        /// Drops the multicast group and closes the socket in separate try blocks, so a failure in
        /// the first does not skip the second. Clearing the field lets the next listener thread
        /// start with a new client.
        /// </summary>
        private void CloseUdpClient()
        {
            if (_UdpClient != null)
            {
                try
                {
                    _UdpClient.DropMulticastGroup(AppSettingsHelper.UDPChannelDataListenerMulticastAddress);
                }
                catch
                {
                }

                try
                {
                    _UdpClient.Close();
                }
                catch
                {
                }
                _UdpClient = null;
            }
        }

        private void EnqueueReceivedEventMessage(byte[] messagePayload)
        {
            lock (_ReceivedEventQueue)
            {
                _ReceivedEventQueue.Enqueue(new QueuedMessage(messagePayload));
                // Set is called inside the lock after the enqueue, so the signal is never raised
                // before the message is in the queue.
                _ReceivedEventQueueWaitHandle.Set();
            }
        }

        private QueuedMessage DequeueReceivedMessage()
        {
            lock (_ReceivedEventQueue)
            {
                // Returns null on an empty queue, which ends the handler's drain loop.
                return (_ReceivedEventQueue.Count == 0) ? null : (QueuedMessage)_ReceivedEventQueue.Dequeue();
            }
        }

        /// <summary>
        /// On each wake-up, drains the queue, parses each payload and delivers every state variable
        /// whose name is a key in _Subscriptions. An exception in one message is published and the
        /// next message is processed; an interrupt or abort ends the thread.
        /// </summary>
        private void ReceivedEventHandlerThread()
        {
            Torrimex.Obdatra.Common.ThreadMonitor.LogThreadID(Thread.CurrentThread);

            TraceLogFilter.WriteLine(TraceLevel.Verbose, "Starting UDPChannelDataListener ReceivedEventHandlerThread");

            try
            {
                while (_Enabled)
                {
                    // Ensure that the throughput of received messages does not cause problems with excessive refetching when the
                    // dialogs on the main thread are resized
                    _ReceivedEventQueueWaitHandle.WaitOne();
                    QueuedMessage queuedMessage = null;
                    while ((queuedMessage = DequeueReceivedMessage()) != null)
                    {
                        try
                        {
                            byte[] messagePayload = queuedMessage.MessagePayload;
                            if (messagePayload != null)
                            {
                                // Parsing and handler calls run while _Subscriptions is locked, so
                                // Subscribe and Unsubscribe on other threads wait until delivery
                                // of this message ends.
                                lock (_Subscriptions)
                                {
                                    // assume the channel message is not subscribed to unless otherwise decided later
                                    bool subscribedData = false;

                                    // _Viewer is read once here and is null while the viewer is
                                    // hidden.
                                    UDPChannelDataPacket udpPacket = new UDPChannelDataPacket(messagePayload, _Viewer);

                                    // signal all subscribers
                                    foreach (UDPStateVariableData nextStateVariable in udpPacket.StateVariables)
                                    {
                                        // Contains is also true for a name whose list is empty
                                        // after Unsubscribe. In that case UpdateStateVariables
                                        // calls nothing.
                                        subscribedData = _Subscriptions.Contains(nextStateVariable.UDPStateVariableName);
                                        if (subscribedData)
                                            UpdateStateVariables(nextStateVariable);
                                    }
                                }
                            }
                        }
                        catch (ThreadInterruptedException)
                        {
                            return;
                        }
                        catch (ThreadAbortException)
                        {
                            return;
                        }
                        catch (System.Exception ex)
                        {
                            // Exceptions thrown by a handler arrive wrapped in
                            // TargetInvocationException from MethodInfo.Invoke and are published
                            // here.
                            ExceptionManager.Publish(ex);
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
            catch (System.Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Runs on the handler thread with _Subscriptions locked. The lock is re-entrant, so a
        /// handler that calls Subscribe or Unsubscribe on this thread changes the list being
        /// enumerated, and the foreach then throws.
        /// </summary>
        internal void UpdateStateVariables(UDPStateVariableData data)
        {
            ArrayList subscribers = _Subscriptions[data.UDPStateVariableName] as ArrayList;
            if (subscribers == null)
                return;

            // notify all quads about the events
            foreach (UDPChannelDataListenerSubscription subscription in subscribers)
            {
                object target = subscription.Subscriber;
                // The arguments are this listener and the reading, so a handler must take (sender,
                // UDPStateVariableData) or Invoke throws. A subscription without a handler is
                // skipped.
                if (target != null && subscription.Method != null)
                    InvokeEventHandler(subscription, target, new object[] { this, data });
            }
        }

        /// <summary>
        /// Send a get request over UDP to request all channels to send all data.
        /// </summary>
        internal void SendUDPRequestGet()
        {
            // Sends one Request:Get at once, whether or not there are subscriptions, to the same
            // loopback port the sender thread uses.
            IPEndPoint ep = new IPEndPoint(
                IPAddress.Parse("127.0.0.1"),
                AppSettingsHelper.UDPChannelDataSenderMulticastPort);

            UdpClient cli = new UdpClient();
            byte[] buf = Encoding.ASCII.GetBytes(_RequestGetMessage);
            cli.Send(buf, buf.Length, ep);

            cli.Close();
        }

        /// <summary>
        /// Helper method to use reflection to invoke subscribed methods.
        /// </summary>
        private void InvokeEventHandler(UDPChannelDataListenerSubscription subscription, object subscriber, object[] parameters)
        {
            subscription.Method.Invoke(subscriber, parameters);
        }

        /// <summary>
        /// Holds a payload together with the time it was queued. The handler thread reads only the
        /// payload.
        /// </summary>
        private class QueuedMessage
        {
            public readonly byte[] MessagePayload;
            public readonly DateTime CreationTime;

            public QueuedMessage(byte[] messagePayload)
            {
                MessagePayload = messagePayload;
                CreationTime = DateTime.Now;
            }
        }
    }
}

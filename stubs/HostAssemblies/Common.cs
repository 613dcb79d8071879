// Stand-in for the host application's Common assembly and its toolkit's network tools: only the
// members that the listeners call, doing their work with the framework's own classes.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Passes on the framework's network availability changes as two events.
    /// </summary>
    public class NetworkAvailabilityHandler
    {
        public delegate void AvailabilityChangedHandler();

        public event AvailabilityChangedHandler NetworkAvailable;
        public event AvailabilityChangedHandler NetworkUnavailable;

        private static readonly NetworkAvailabilityHandler _Instance = new NetworkAvailabilityHandler();
        public static NetworkAvailabilityHandler Instance
        {
            get { return _Instance; }
        }

        private NetworkAvailabilityHandler()
        {
            NetworkChange.NetworkAvailabilityChanged += HandleNetworkAvailabilityChanged;
        }

        public bool IsNetworkAvailable
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        private void HandleNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            AvailabilityChangedHandler handler = e.IsAvailable ? NetworkAvailable : NetworkUnavailable;
            if (handler != null)
                handler();
        }
    }

    public static class ThreadMonitor
    {
        public static void LogThreadID(Thread thread)
        {
            Trace.WriteLine(string.Format("Thread {0} has managed id {1}", thread.Name, thread.ManagedThreadId));
        }
    }

    public static class ThreadKiller
    {
        /// <summary>
        /// Stops the thread and clears the reference, so that a new thread can be started later.
        /// </summary>
        public static void Kill(ref Thread thread)
        {
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Abort();
                thread.Join(1000);
            }
            thread = null;
        }
    }

    /// <summary>
    /// Reads the host's application settings, each under its own name.
    /// </summary>
    public static class AppSettingsHelper
    {
        public static int SecondsBetweenUDPRequestGet
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["SecondsBetweenUDPRequestGet"]); }
        }

        public static int UDPChannelDataSenderMulticastPort
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["UDPChannelDataSenderMulticastPort"]); }
        }

        public static int UDPChannelDataListenerMulticastPort
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["UDPChannelDataListenerMulticastPort"]); }
        }

        public static int ChannelDataListenerMulticastTTL
        {
            get { return Convert.ToInt32(ConfigurationManager.AppSettings["ChannelDataListenerMulticastTTL"]); }
        }

        public static IPAddress UDPChannelDataListenerMulticastAddress
        {
            get { return IPAddress.Parse(ConfigurationManager.AppSettings["UDPChannelDataListenerMulticastAddress"]); }
        }
    }
}

namespace Torrimex.Toolkit.NetworkTools
{
    public static class IPAddressListHelper
    {
        /// <summary>
        /// This machine's own addresses: every interface's unicast addresses, loopback included.
        /// </summary>
        public static IList<IPAddress> IPAddressList
        {
            get
            {
                List<IPAddress> addresses = new List<IPAddress>();
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                        addresses.Add(address.Address);
                }
                return addresses;
            }
        }
    }
}

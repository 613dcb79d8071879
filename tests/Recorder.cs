using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.UDPChannelDataListener;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    /// <summary>
    /// A subscriber that keeps every value a listener hands it.
    /// </summary>
    public class Recorder
    {
        private readonly List<UDPStateVariableData> _Received = new List<UDPStateVariableData>();

        private void OnUDPStateVariableChanged(object sender, UDPStateVariableData data)
        {
            lock (_Received)
            {
                _Received.Add(data);
                Monitor.PulseAll(_Received);
            }
        }

        /// <summary>
        /// Waits up to the timeout for a value of that name, and returns the latest one, or null.
        /// </summary>
        public UDPStateVariableData? WaitFor(string name, int timeoutMS = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMS);
            lock (_Received)
            {
                while (true)
                {
                    UDPStateVariableData? latest = null;
                    foreach (UDPStateVariableData data in _Received)
                        if (data.UDPStateVariableName == name)
                            latest = data;
                    TimeSpan left = end - DateTime.Now;
                    if (latest != null || left <= TimeSpan.Zero)
                        return latest;
                    Monitor.Wait(_Received, left);
                }
            }
        }

        /// <summary>
        /// Sends the packet every quarter second, since the listener may not be bound yet, until a
        /// value of that name arrives; returns it, or null after three seconds.
        /// </summary>
        public UDPStateVariableData? SendUntil(int port, byte[] packet, string name)
        {
            for (int i = 0; i < 12; i++)
            {
                Udp.Send(port, packet);
                UDPStateVariableData? data = WaitFor(name, 250);
                if (data != null)
                    return data;
            }
            return null;
        }

        public int Count(string name)
        {
            lock (_Received)
                return _Received.FindAll(data => data.UDPStateVariableName == name).Count;
        }
    }

    public static class Udp
    {
        public static void Send(int port, byte[] packet)
        {
            using (UdpClient client = new UdpClient())
                client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        public static void Send(int port, string packet)
        {
            Send(port, Encoding.ASCII.GetBytes(packet));
        }
    }
}

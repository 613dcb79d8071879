using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.NSData;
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
        /// Waits up to the timeout for a value of that name (and that value, unless null), and
        /// returns the latest one, or null.
        /// </summary>
        public UDPStateVariableData? WaitFor(string name, string value = null, int timeoutMS = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMS);
            lock (_Received)
            {
                while (true)
                {
                    UDPStateVariableData? latest = null;
                    foreach (UDPStateVariableData data in _Received)
                        if (data.UDPStateVariableName == name && (value == null || data.UDPStateVariableValue == value))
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
        public UDPStateVariableData? SendUntil(int port, byte[] packet, string name, string value = null)
        {
            for (int i = 0; i < 12; i++)
            {
                Udp.Send(port, packet);
                UDPStateVariableData? data = WaitFor(name, value, 250);
                if (data != null)
                    return data;
            }
            return null;
        }

        public int Count(string name, string value)
        {
            lock (_Received)
                return _Received.FindAll(data => data.UDPStateVariableName == name && data.UDPStateVariableValue == value).Count;
        }
    }

    public static class Udp
    {
        public static void Send(int port, byte[] packet)
        {
            using (UdpClient client = new UdpClient())
                client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        public static byte[] NavBridge(string records)
        {
            return Encoding.ASCII.GetBytes("<NavBridge>" + records + "</NavBridge>");
        }

        /// <summary>
        /// Packet type 50177 and the NSData.SounderMode record, the fields after SourceType zero.
        /// </summary>
        public static byte[] ModePacket(STDepthStatus depthStatus, ushort depth, STMode sonarState, STSourceType sourceType)
        {
            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write((ushort)50177);
            writer.Write((byte)depthStatus);
            writer.Write(depth);
            writer.Write((byte)sonarState);
            writer.Write((byte)sourceType);
            writer.Write(new byte[12]);
            return packet.ToArray();
        }

        public static byte[] SensorPacket(NSData.Sensor sensor)
        {
            byte[] record = SounderStructConverter.SounderSensorToBytes(sensor);
            byte[] packet = new byte[2 + record.Length];
            BitConverter.GetBytes((ushort)50192).CopyTo(packet, 0);
            record.CopyTo(packet, 2);
            return packet;
        }

        /// <summary>
        /// A socket on 127.0.0.1 that gives up a receive after three seconds.
        /// </summary>
        public static UdpClient Bind(int port)
        {
            UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            client.Client.ReceiveTimeout = 3000;
            return client;
        }
    }
}

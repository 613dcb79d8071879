// Plain stand-in for the two devices the library listens to, the vessel network box (VNIB) and the
// echo sounder. It answers each get-request with the values given on its command line; in sounder
// mode it also sends its mode and sensor packets to the state address once a second, as the sounder
// does. It is not a model of either device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using Torrimex.Obdatra.NSData;

namespace Torrimex.Obdatra.Devices
{
    static class Program
    {
        const string Usage =
            "usage: Devices.exe vnib LISTEN_ADDRESS:PORT REPLY_ADDRESS:PORT [NAME VALUE VALID]...\n" +
            "       Devices.exe sounder CONTROL_ADDRESS:PORT STATE_ADDRESS:PORT depth=N depthstatus=N sonar=N source=N\n" +
            "           temperature=N temperaturesupported=N speed=N speedsupported=N total=N trip=N distancesupported=N";

        static Timer _StateSender;

        static int Main(string[] args)
        {
            if (args.Length < 3 || (args[0] != "vnib" && args[0] != "sounder"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (UdpClient socket = new UdpClient(EndPoint(args[1])))
            {
                IPEndPoint replyTo = EndPoint(args[2]);
                Dictionary<string, string> values = Values(args);
                Console.WriteLine("{0} stand-in listening on {1}, answering to {2}", args[0], args[1], args[2]);
                _StateSender = args[0] == "vnib" ? null : new Timer(delegate
                {
                    foreach (ushort code in new ushort[] { 49666, 49674 })
                    {
                        byte[] state = SounderReply(BitConverter.GetBytes(code), values);
                        socket.Send(state, state.Length, replyTo);
                    }
                }, null, 0, 1000);
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                {
                    byte[] request = socket.Receive(ref from);
                    byte[] reply = args[0] == "vnib" ? NavBridgeReply(request, args) : SounderReply(request, values);
                    if (reply != null)
                    {
                        socket.Send(reply, reply.Length, replyTo);
                        Console.WriteLine("answered a {0}-byte request with {1} bytes", request.Length, reply.Length);
                    }
                }
            }
        }

        static IPEndPoint EndPoint(string addressAndPort)
        {
            string[] parts = addressAndPort.Split(':');
            return new IPEndPoint(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
        }

        /// <summary>
        /// One NavBridge packet with a name, value and valid element for each triple of arguments
        /// after the two addresses.
        /// </summary>
        static byte[] NavBridgeReply(byte[] request, string[] args)
        {
            if (!Encoding.ASCII.GetString(request).Contains("<packet>Request:Get</packet>"))
                return null;

            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NavBridge>\n");
            for (int i = 3; i + 2 < args.Length; i += 3)
            {
                xml.AppendFormat("<name>{0}</name><value>{1}</value><valid>{2}</valid>\n",
                    SecurityElement.Escape(args[i]), SecurityElement.Escape(args[i + 1]), SecurityElement.Escape(args[i + 2]));
            }
            xml.Append("</NavBridge>\n");
            return Encoding.ASCII.GetBytes(xml.ToString());
        }

        static Dictionary<string, string> Values(string[] args)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 3; i < args.Length; i++)
            {
                string[] pair = args[i].Split(new char[] { '=' }, 2);
                if (pair.Length == 2)
                    values[pair[0]] = pair[1];
            }
            return values;
        }

        /// <summary>
        /// Request 49666 gets a mode packet (type 50177), request 49674 a sensor packet (type 50192).
        /// </summary>
        static byte[] SounderReply(byte[] request, Dictionary<string, string> values)
        {
            if (request.Length != 2)
                return null;

            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            switch (BitConverter.ToUInt16(request, 0))
            {
                case 49666:
                    // The NSData.SounderMode record, field by field (Pack = 1); the fields after
                    // SourceType are left zero.
                    writer.Write((ushort)50177);
                    writer.Write(byte.Parse(values["depthstatus"]));
                    writer.Write(ushort.Parse(values["depth"]));
                    writer.Write(byte.Parse(values["sonar"]));
                    writer.Write(byte.Parse(values["source"]));
                    writer.Write(new byte[12]);
                    break;

                case 49674:
                    Sensor sensor = new Sensor();
                    sensor.WaterTemperatureSupported = byte.Parse(values["temperaturesupported"]);
                    sensor.WaterTemperatureInDegBy10 = ushort.Parse(values["temperature"]);
                    sensor.WaterSpeedSupported = byte.Parse(values["speedsupported"]);
                    sensor.WaterSpeedInMBy10 = ushort.Parse(values["speed"]);
                    sensor.DistanceDataSupported = (STDataStatus)byte.Parse(values["distancesupported"]);
                    sensor.TotalDistanceInM = uint.Parse(values["total"]);
                    sensor.TripDistanceInM = uint.Parse(values["trip"]);
                    writer.Write((ushort)50192);
                    writer.Write(SounderStructConverter.SounderSensorToBytes(sensor));
                    break;

                default:
                    return null;
            }
            return packet.ToArray();
        }
    }
}

/*
 * Tests UDPChannelSounderDataListenerFacade with binary sounder packets. Mode and sensor packets
 * sent to the state port must yield named values, request codes must reach the control port, and a
 * silent sounder must turn subscribed names NotValid. Malformed packets must be ignored, and a
 * host process lacking SounderNetworkSettings.xml must keep running. Each name gets its own
 * Recorder through Subscribe, and most waits name an exact value string rather than accepting any
 * value for the name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Torrimex.Obdatra.NSData;
using Xunit;

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    public class UDPChannelSounderDataListenerTests
    {
        // The sounder's ports in SounderNetworkSettings.xml.
        private const int StatePort = 47011;
        private const int ControlPort = 47012;

        private static Recorder Subscribe(string name)
        {
            Recorder recorder = new Recorder();
            UDPChannelSounderDataListenerFacade.Subscribe(recorder, name);
            return recorder;
        }

        [Fact]
        public void ProgramWithoutSounderSettingsKeepsRunning()
        {
            // The example host as its own process, since the test host outlives an unhandled
            // exception on a thread and a program does not; its folder has no SounderNetworkSettings.xml.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The copy is flat: only files directly in the base directory are copied, and
            // subfolders are not.
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (Path.GetFileName(file) != "SounderNetworkSettings.xml")
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));

            // mono must be on the PATH, and standard input is redirected so the test can send the
            // line that is expected to end the host.
            ProcessStartInfo start = new ProcessStartInfo("mono", "ConsoleHost.exe SonarState");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process host = Process.Start(start))
            {
                // WaitForExit(2000) returning true means the host ended by itself within 2 s,
                // which fails the Fact; after the empty line the host must exit within 10 s with
                // code 0.
                bool endedEarly = host.WaitForExit(2000);
                host.StandardInput.WriteLine();

                Assert.False(endedEarly);
                Assert.True(host.WaitForExit(10000));
                Assert.Equal(0, host.ExitCode);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ModePacketGivesDepthSonarStateAndSourceType()
        {
            Recorder depth = Subscribe("DepthBelowTransducer");
            Recorder sonarState = Subscribe("SonarState");
            Recorder sourceType = Subscribe("SourceType");

            // Waiting for the exact depth 4660 ties the wait to this packet. The same packet must
            // also set SonarState to the STMode name and SourceType to the STSourceType name.
            depth.SendUntil(StatePort, Udp.ModePacket(STDepthStatus.STDepthStatusValid, 4660, STMode.On, STSourceType.SourceTypeOnboard),
                "DepthBelowTransducer", "4660");

            Assert.Equal("DepthBelowTransducer=4660 Valid", depth.WaitFor("DepthBelowTransducer").ToString());
            Assert.Equal("SonarState=On Valid", sonarState.WaitFor("SonarState", "On").ToString());
            Assert.Equal("SourceType=SourceTypeOnboard Valid", sourceType.WaitFor("SourceType", "SourceTypeOnboard").ToString());
        }

        [Fact]
        public void SensorPacketGivesTemperatureSpeedAndDistances()
        {
            Recorder temperature = Subscribe("WaterTemperature");
            Recorder speed = Subscribe("WaterSpeed");
            Recorder total = Subscribe("TotalDistance");
            Recorder trip = Subscribe("TripDistance");
            // Values arrive unscaled, so 215 stays 215, and the support fields left at zero are
            // expected to give Valid.
            NSData.Sensor sensor = new NSData.Sensor { WaterTemperatureInDegBy10 = 215, WaterSpeedInMBy10 = 63, TotalDistanceInM = 123456, TripDistanceInM = 4321 };

            trip.SendUntil(StatePort, Udp.SensorPacket(sensor), "TripDistance", "4321");

            Assert.Equal("WaterTemperature=215 Valid", temperature.WaitFor("WaterTemperature", "215").ToString());
            Assert.Equal("WaterSpeed=63 Valid", speed.WaitFor("WaterSpeed", "63").ToString());
            Assert.Equal("TotalDistance=123456 Valid", total.WaitFor("TotalDistance", "123456").ToString());
            Assert.Equal("TripDistance=4321 Valid", trip.WaitFor("TripDistance", "4321").ToString());
        }

        [Fact]
        public void RequestGetSendsBothRequestCodes()
        {
            // Started before the socket opens, so that the listener's own first request is not
            // the one received.
            Assert.NotNull(UDPChannelSounderDataListener.Instance);
            using (UdpClient sounder = Udp.Bind(ControlPort))
            {
                UDPChannelSounderDataListenerFacade.SendUDPRequestGet();

                IPEndPoint from = null;
                // The first two bytes of each datagram are read as a UInt16, and both codes must
                // arrive in this order after the one SendUDPRequestGet call.
                Assert.Equal(49666, BitConverter.ToUInt16(sounder.Receive(ref from), 0));
                Assert.Equal(49674, BitConverter.ToUInt16(sounder.Receive(ref from), 0));
            }
        }

        [Fact]
        public void SilentSounderMakesEverySubscribedNameNotValid()
        {
            Recorder silent = Subscribe("NoPacketCarriesThis");

            // No packet sets this name, so within up to 12 s it must arrive with an empty value
            // and NotValid.
            Assert.Equal("NoPacketCarriesThis= NotValid", silent.WaitFor("NoPacketCarriesThis", null, 12000).ToString());
        }

        [Fact]
        public void SounderPacketRules()
        {
            Recorder depth = Subscribe("DepthBelowTransducer");
            Recorder temperature = Subscribe("WaterTemperature");
            Recorder speed = Subscribe("WaterSpeed");
            Recorder distance = Subscribe("TotalDistance");
            byte[] mode = Udp.ModePacket(STDepthStatus.STDepthStatusValid, 1001, STMode.Standby, STSourceType.SourceTypeLow);
            // This mode packet is delivered here and sent again in the loop below, yet the value
            // 1001 must be counted only once.
            depth.SendUntil(StatePort, mode, "DepthBelowTransducer", "1001");

            byte[] shortMode = Udp.ModePacket(STDepthStatus.STDepthStatusValid, 1002, STMode.Standby, STSourceType.SourceTypeLow);
            // Each broken packet carries its own depth or temperature so that its absence can be
            // checked. shortMode and shortSensor each lose their last byte, and unknownType has
            // its first two bytes replaced by 50178.
            Array.Resize(ref shortMode, shortMode.Length - 1);
            byte[] unknownType = Udp.ModePacket(STDepthStatus.STDepthStatusValid, 1003, STMode.Standby, STSourceType.SourceTypeLow);
            BitConverter.GetBytes((ushort)50178).CopyTo(unknownType, 0);
            byte[] shortSensor = Udp.SensorPacket(new NSData.Sensor { WaterTemperatureInDegBy10 = 111 });
            Array.Resize(ref shortSensor, shortSensor.Length - 1);
            // WaterSpeedSupported 1 and DistanceDataSupported STDataStatusNoData make speed and
            // distance NotValid, while the temperature, with no support field set, stays Valid.
            NSData.Sensor sensor = new NSData.Sensor
            {
                WaterTemperatureInDegBy10 = 222,
                WaterSpeedSupported = 1,
                WaterSpeedInMBy10 = 33,
                DistanceDataSupported = STDataStatus.STDataStatusNoData,
                TotalDistanceInM = 44
            };
            foreach (byte[] packet in new byte[][] { mode, shortMode, unknownType, shortSensor, Udp.SensorPacket(sensor) })
                Udp.Send(StatePort, packet);

            Assert.Equal("WaterTemperature=222 Valid", temperature.WaitFor("WaterTemperature", "222").ToString());
            Assert.Equal("WaterSpeed=33 NotValid", speed.WaitFor("WaterSpeed", "33").ToString());
            Assert.Equal("TotalDistance=44 NotValid", distance.WaitFor("TotalDistance", "44").ToString());
            // These zero-timeout checks are made only after the values of the last packet in the
            // loop have arrived.
            Assert.Null(temperature.WaitFor("WaterTemperature", "111", 0));
            Assert.Equal(1, depth.Count("DepthBelowTransducer", "1001"));
            Assert.Null(depth.WaitFor("DepthBelowTransducer", "1002", 0));
            Assert.Null(depth.WaitFor("DepthBelowTransducer", "1003", 0));

            // A depth status of BelowMinDepth still delivers the value 1004 but marks it NotValid.
            Udp.Send(StatePort, Udp.ModePacket(STDepthStatus.STDepthStatusBelowMinDepth, 1004, STMode.Standby, STSourceType.SourceTypeLow));
            Assert.Equal("DepthBelowTransducer=1004 NotValid", depth.WaitFor("DepthBelowTransducer", "1004").ToString());
        }
    }
}

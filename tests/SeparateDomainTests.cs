/*
 * Runs listener checks that need fresh process-wide state, each inside a new AppDomain that is
 * unloaded afterwards. RunInOwnDomain builds the domain with the test host's base directory and
 * SeparateDomain.config, then invokes a static job in it. The job stores its trace string under
 * "seen" with SetData, RunInOwnDomain reads it back, and each Fact compares it with the expected
 * trace.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.NSData;
using Torrimex.Obdatra.SetupProperties;
using Xunit;

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    /// <summary>
    /// A listener cannot come back after Shutdown, and reads the simulate mode once, so these run
    /// in AppDomains of their own; each hands back what it saw as a string.
    /// </summary>
    public class SeparateDomainTests
    {
        /// <summary>
        /// GetData is called inside the try, before the finally unloads the domain, so the job's
        /// result is read while the domain still exists; a job that never sets "seen" yields null.
        /// </summary>
        private static string RunInOwnDomain(CrossAppDomainDelegate job)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            // Settings read inside the new domain, such as the multicast port, come from this file
            // rather than from the test host's configuration.
            setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, "SeparateDomain.config");
            AppDomain domain = AppDomain.CreateDomain(job.Method.Name, null, setup);
            try
            {
                domain.DoCallBack(job);
                return (string)domain.GetData("seen");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void NothingIsDeliveredAfterShutdown()
        {
            Assert.Equal("Depth=1 Valid, then nothing", RunInOwnDomain(DeliverThenShutdown));
        }

        private static void DeliverThenShutdown()
        {
            int port = AppSettingsHelper.UDPChannelDataListenerMulticastPort;
            Recorder recorder = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(recorder, "Depth");
            string seen = recorder.SendUntil(port, Udp.NavBridge("<name>Depth</name><value>1</value><valid>1</valid>"), "Depth").ToString();

            UDPChannelDataListenerFacade.Shutdown();
            Udp.Send(port, Udp.NavBridge("<name>Depth</name><value>2</value><valid>1</valid>"));

            // A null from WaitFor after 1000 ms appends ", then nothing", the ending the Fact
            // expects once Depth=2 has been sent after Shutdown.
            seen += recorder.WaitFor("Depth", "2", 1000) == null ? ", then nothing" : ", then Depth=2";
            AppDomain.CurrentDomain.SetData("seen", seen);
        }

        [Fact]
        public void SimulateModeUsesSimulatorPorts()
        {
            Assert.Equal("request 49666, SonarState=Standby Valid", RunInOwnDomain(SimulateSounder));
        }

        private static void SimulateSounder()
        {
            // The simulator's ports in SounderNetworkSettings.xml.
            GlobalProperties.Instance.SimulateMode = SimulateModeEnum.Enabled;
            // The simulator socket is bound before the subscription, so the listener's first
            // request is caught here; its first two bytes are read as a UInt16 and expected to be
            // 49666.
            using (UdpClient simulator = Udp.Bind(47022))
            {
                Recorder recorder = new Recorder();
                UDPChannelSounderDataListenerFacade.Subscribe(recorder, "SonarState");
                IPEndPoint from = null;
                string seen = "request " + BitConverter.ToUInt16(simulator.Receive(ref from), 0);

                // The mode packet goes to the simulator's state port 47021, and STMode.Standby is
                // expected to read back as SonarState=Standby Valid.
                seen += ", " + recorder.SendUntil(47021,
                    Udp.ModePacket(STDepthStatus.STDepthStatusValid, 5, STMode.Standby, STSourceType.SourceTypeLow), "SonarState");
                UDPChannelSounderDataListenerFacade.Shutdown();
                AppDomain.CurrentDomain.SetData("seen", seen);
            }
        }
    }
}

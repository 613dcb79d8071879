using System.Text;
using Torrimex.Obdatra.Common;
using Xunit;

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    public class UDPChannelDataListenerTests
    {
        [Fact]
        public void NavBridgePacketReachesSubscriber()
        {
            Recorder recorder = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(recorder, "Depth");

            UDPStateVariableData? depth = recorder.SendUntil(AppSettingsHelper.UDPChannelDataListenerMulticastPort,
                Encoding.ASCII.GetBytes("<NavBridge><name>Depth</name><value>12.5</value><valid>1</valid></NavBridge>"), "Depth");

            Assert.Equal("Depth=12.5 Valid", depth.ToString());
        }
    }
}

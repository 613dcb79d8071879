/*
 * Drives UDPChannelDataListenerFacade over real UDP. NavBridge XML sent to the configured listener
 * port must reach subscribers as a name, a value and a validity, and requests must reach the
 * sender port. Subscription and parsing rules are checked as well. All Facts share the facade's
 * listener, so each subscribes under names no other Fact in this class uses, and zero-timeout
 * absence checks come only after a later value has arrived.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Torrimex.Obdatra.Common;
using Xunit;

namespace Torrimex.Obdatra.UDPChannelDataListener.Tests
{
    public class UDPChannelDataListenerTests
    {
        private static readonly int Port = AppSettingsHelper.UDPChannelDataListenerMulticastPort;

        [Fact]
        public void NavBridgePacketReachesSubscriber()
        {
            Recorder recorder = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(recorder, "Depth");

            // The raw bytes show the full envelope: records of name, value and valid elements
            // inside a NavBridge element, where valid 1 reads as Valid.
            UDPStateVariableData? depth = recorder.SendUntil(Port,
                Encoding.ASCII.GetBytes("<NavBridge><name>Depth</name><value>12.5</value><valid>1</valid></NavBridge>"), "Depth");

            Assert.Equal("Depth=12.5 Valid", depth.ToString());
        }

        [Fact]
        public void TwoRecordsReachObjectSubscribedToBothNames()
        {
            Recorder recorder = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(recorder, "Heading", "Speed");

            // The wait is on Speed, the second record, before Heading is read, so both values come
            // from this one packet; valid 0 yields NotValid.
            recorder.SendUntil(Port, Udp.NavBridge(
                "<name>Heading</name><value>271</value><valid>1</valid><name>Speed</name><value>6.2</value><valid>0</valid>"), "Speed");

            Assert.Equal("Heading=271 Valid", recorder.WaitFor("Heading").ToString());
            Assert.Equal("Speed=6.2 NotValid", recorder.WaitFor("Speed").ToString());
        }

        [Fact]
        public void RequestGetIsSentEverySecondAndOnDemand()
        {
            UDPChannelDataListenerFacade.Subscribe(new Recorder(), "Polled");
            using (UdpClient device = Udp.Bind(AppSettingsHelper.UDPChannelDataSenderMulticastPort))
            {
                IPEndPoint from = null;
                // The first periodic request is kept and the second is received and discarded, so
                // the next receive should answer SendUDPRequestGet. It must match the periodic
                // text and arrive within 500 ms.
                string first = Encoding.ASCII.GetString(device.Receive(ref from));
                device.Receive(ref from);

                DateTime asked = DateTime.Now;
                UDPChannelDataListenerFacade.SendUDPRequestGet();
                string onDemand = Encoding.ASCII.GetString(device.Receive(ref from));

                Assert.Contains("<packet>Request:Get</packet>", first);
                Assert.Equal(first, onDemand);
                Assert.True(DateTime.Now - asked < TimeSpan.FromMilliseconds(500));
            }
        }

        [Fact]
        public void SubscribingRules()
        {
            Assert.Throws<ArgumentException>(() => UDPChannelDataListenerFacade.Subscribe(null, "Rule"));

            Recorder leaving = new Recorder();
            Recorder staying = new Recorder();
            Recorder dropped = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(leaving, "Rule");
            UDPChannelDataListenerFacade.Subscribe(staying, "Rule");
            // With AllowSubscribe false, Subscribe returns without error but registers nothing, as
            // the later null for dropped shows; the finally restores it so other Facts can
            // subscribe.
            UDPChannelDataListenerFacade.AllowSubscribe = false;
            try
            {
                UDPChannelDataListenerFacade.Subscribe(dropped, "Rule");
            }
            finally
            {
                UDPChannelDataListenerFacade.AllowSubscribe = true;
            }
            // Subscribing the same object to the same name a second time throws
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => UDPChannelDataListenerFacade.Subscribe(leaving, "Rule"));

            // Value 1 is awaited first so that leaving is known to be registered before
            // Unsubscribe; value 2 must then reach staying only.
            leaving.SendUntil(Port, Udp.NavBridge("<name>Rule</name><value>1</value><valid>1</valid>"), "Rule");
            UDPChannelDataListenerFacade.Unsubscribe(leaving);
            Udp.Send(Port, Udp.NavBridge("<name>Rule</name><value>2</value><valid>1</valid>"));

            Assert.NotNull(staying.WaitFor("Rule", "2"));
            Assert.Null(leaving.WaitFor("Rule", "2", 0));
            Assert.Null(dropped.WaitFor("Rule", null, 0));
            // This call would throw ApplicationException if Unsubscribe had left the earlier
            // registration in place.
            UDPChannelDataListenerFacade.Subscribe(leaving, "Rule");
        }

        [Fact]
        public void NavBridgeParsingRules()
        {
            Recorder first = new Recorder();
            Recorder second = new Recorder();
            UDPChannelDataListenerFacade.Subscribe(first, "NoValid", "EmptyValue");
            UDPChannelDataListenerFacade.Subscribe(second, "ValidTwo", "BeforeError");

            // One packet covers the parsing rules. A record without valid is not delivered, an
            // empty value element gives an empty Valid value, and any valid other than 1 gives
            // NotValid. A malformed record at the end does not cancel the records before it.
            second.SendUntil(Port, Udp.NavBridge(
                "<name>NoValid</name><value>5</value>" +
                "<name>EmptyValue</name><value/><valid>1</valid>" +
                "<name>ValidTwo</name><value>x</value><valid>2</valid>" +
                "<name>BeforeError</name><value>4</value><valid>1</valid>" +
                "<name>Broken</oops>"), "BeforeError");

            Assert.Null(first.WaitFor("NoValid", null, 0));
            Assert.Equal("EmptyValue= Valid", first.WaitFor("EmptyValue").ToString());
            Assert.Equal("ValidTwo=x NotValid", second.WaitFor("ValidTwo").ToString());
            Assert.Equal("BeforeError=4 Valid", second.WaitFor("BeforeError").ToString());
        }
    }
}

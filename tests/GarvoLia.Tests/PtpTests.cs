using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // PTPv2 messages and their value strings.
    public class PtpTests
    {
        [Theory]
        [InlineData(PTP_MESSAGE_TYPE.PTP_MESSAGE_SYNC, "Sync", 0)]
        [InlineData(PTP_MESSAGE_TYPE.PTP_MESSAGE_DELAY_REQ, "Delay_Req", 1)]
        public void Ptp_PackedMessageUnpacksToItsFields(PTP_MESSAGE_TYPE type, string name, byte control)
        {
            byte[] buf;
            // 0xFD read as a signed byte is -3, which comes back below as logMessageInterval. The
            // 44 is the message length.
            PTPv2.msgPackHeader(out buf, 5, 0xFD, 44);
            if (type == PTP_MESSAGE_TYPE.PTP_MESSAGE_SYNC)
                PTPv2.msgPackSync(ref buf, 44, 0x1234);
            else
                PTPv2.msgPackDelayRequest(ref buf, 44, 0x1234);

            MsgHeader h = new MsgHeader();
            PTPv2.msgUnpackHeader(ref h, buf);
            Assert.Equal(name, PTPv2.GetMessageType(h.messageType));
            Assert.Equal(2, h.versionPTP);
            Assert.Equal(44, h.messageLength);
            Assert.Equal(5, h.domainNumber);
            // The packer fills the clock identity and port number 1 by itself; only domain,
            // interval, length and sequence come from the caller.
            Assert.Equal(new byte[] { 0x00, 0x03, 0xF4, 0xFF, 0xFE, 0x00, 0x00, 0x01 }, h.sourcePortIdentity_clockIdentity);
            Assert.Equal(1, h.sourcePortIdentity_portNumber);
            Assert.Equal(0x1234, h.sequenceId);
            Assert.Equal(control, h.controlField);
            Assert.Equal(-3, h.logMessageInterval);

            MsgSync sync = new MsgSync();
            PTPv2.msgUnpackSync(ref sync, buf);
            // Seconds since the Unix epoch. The origin timestamp is taken when the message is
            // packed, so it may be up to 5 s behind the test clock and 1 s ahead.
            double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            Assert.InRange(sync.originTimestamp_seconds_lsb + sync.originTimestamp_nanoseconds / 1e9, now - 5, now + 1);
            // The upper 16 bits of the seconds stay zero while Unix time still fits in 32 bits.
            Assert.Equal(0, sync.originTimestamp_seconds_msb);
        }

        [Fact]
        public void PtpStrings_NameKnownValuesAndFallBackForOthers()
        {
            // A known value is named with the number in parentheses. Unknown values give "N/A
            // (n)", except the transport protocol, which gives "", and the communications model,
            // which gives the bare number.
            Assert.Equal("Slave (9)", PTPv2_Strings.GetPortState(9));
            Assert.Equal("N/A (12)", PTPv2_Strings.GetPortState(12));
            Assert.Equal("Default (248)", PTPv2_Strings.GetClockClass(248));
            Assert.Equal("N/A (100)", PTPv2_Strings.GetClockClass(100));
            Assert.Equal("100 ns (33)", PTPv2_Strings.GetClockAccuracy(0x21));
            Assert.Equal("GPS (32)", PTPv2_Strings.GetTimeSource(0x20));
            Assert.Equal("N/A (1)", PTPv2_Strings.GetTimeSource(1));
            Assert.Equal("UDPv6 (1)", PTPv2_Strings.GetNetworkTransportProtocol(1));
            Assert.Equal("", PTPv2_Strings.GetNetworkTransportProtocol(9));
            Assert.Equal("Peer-to-Peer (2)", PTPv2_Strings.GetDelayMechanism(2));
            Assert.Equal("Multicast (2)", PTPv2_Strings.GetCommunicationsModel(2));
            Assert.Equal("0", PTPv2_Strings.GetCommunicationsModel(7));
        }

        [Fact]
        public void Ptp_SendPtpDeliversSyncAndDelayReqToTheConfiguredAddress()
        {
            string saved = PTPv2.DestinationAddress;
            using (UdpClient rx = new UdpClient())
            {
                // Lets the receiver bind port 319 on this loopback address even if another socket
                // already holds that port.
                rx.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                rx.Client.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.38"), 319));
                rx.Client.ReceiveTimeout = 5000;
                PTPv2.DestinationAddress = "127.0.0.38";
                try
                {
                    // Starting at 65535 shows the wrap. Two Syncs and one Delay_Req arrive as
                    // 65535, 0 and 1, which leaves seq at 2.
                    ushort seq = 65535;
                    new PTPv2().SendPTP(PTP_MESSAGE_TYPE.PTP_MESSAGE_SYNC, 3, 0, 2, ref seq, 0);
                    new PTPv2().SendPTP(PTP_MESSAGE_TYPE.PTP_MESSAGE_DELAY_REQ, 3, 0, 1, ref seq, 1000);
                    Assert.Equal(2, seq);

                    var got = Enumerable.Range(0, 3).Select(_ =>
                    {
                        IPEndPoint from = null;
                        MsgHeader h = new MsgHeader();
                        PTPv2.msgUnpackHeader(ref h, rx.Receive(ref from));
                        return Tuple.Create((int)h.messageType, (int)h.sequenceId, (int)h.domainNumber, from.Port);
                    }).ToArray();
                    Assert.Equal(new[] { Tuple.Create(0, 65535, 3, 319), Tuple.Create(0, 0, 3, 319), Tuple.Create(1, 1, 3, 319) }, got);
                }
                finally { PTPv2.DestinationAddress = saved; }
            }
            // The finally block restores the static address, so later tests see the default
            // multicast group again.
            Assert.Equal("224.0.1.129", PTPv2.DestinationAddress);
        }
    }
}

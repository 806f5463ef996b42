using System;
using System.Linq;
using System.Net.Sockets;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // Device commands over Modbus (register 8002 parameter, then 8001 command code); UDP and TCP reboots.
    public class CommandTests
    {
        /// <summary>
        /// Loopback address where Device.Start serves the simulated device, so the tests need no
        /// network.
        /// </summary>
        const string Ip = "127.0.0.22";

        [Fact]
        public void Commands_WriteTheirParameterThenTheirCode()
        {
            using (var dev = Device.Start(Ip))
            {
                Socket s, t;
                Assert.True(EthernetTransportLayer.ConnectTcp(out s, Ip, Modbus.Port, 2000));
                using (s)
                {
                    Commands_Modbus.CalibrateRate(s, 5);
                    Commands_Modbus.ClearEvents(s, 2);
                    Commands_Modbus.ResetPTPcounters(s, 3);
                    Commands_Modbus.ResetPTPdelays(s);
                    Commands_Modbus.ResetPTPclocksteps(s);
                    Commands_Modbus.ResetUDPCounters(s);
                    Commands_Modbus.EnergizeOutput(s, true, 4);
                    Commands_Modbus.EnergizeOutput(s, false, 4);
                    Commands_Modbus.ControlOutputMask(s, 0x0F);
                    // These calls open their own connection through t instead of using s, and
                    // report failure as false.
                    Assert.True(Commands_Modbus.AutoTestMode(out t, Ip, Modbus.Port, 2000));
                    Assert.True(Commands_Modbus.ResetAllInputCounters(out t, Ip, Modbus.Port, 2000));
                    Assert.True(Commands_Modbus.ResetAllOutputCounters(out t, Ip, Modbus.Port, 2000));
                    // The unchecked cast stores -330 as 65206 (65536 - 330); the getter must read
                    // it back as signed.
                    Assert.True(Commands_Modbus.SetTimeZoneOffset(out t, Ip, Modbus.Port, 2000, unchecked((ushort)-330)));
                    Assert.Equal(-330, Commands_Modbus.GetTimeZoneOffset(s));

                    dev.Set(255, 17);
                    Assert.Equal(17, Commands_Modbus.GetLastEvent(s));
                    long tics = 0;
                    bool valid = false;
                    string ev = Commands_Modbus.GetEventsFC20(s, 2000, 5, ref tics, ref valid);
                    Assert.True(valid);
                    Assert.StartsWith(" 0 1 0 0 0 21 1 20 18 17 6 0 5 0 17 ", ev);
                    // The events reply is a space-separated string that holds 27 values.
                    Assert.Equal(27, ev.Trim().Split(' ').Length);
                    Assert.True(tics > 0);
                }
                // Each entry is the command code followed by the parameter register's value when
                // 8001 was written. Commands without a parameter reuse the previous one, so the
                // three PTP resets and the UDP reset all show 3.
                Assert.Equal(new[] { "8001=411,5", "8001=4210,2", "8001=7777,3", "8001=7778,3", "8001=7779,3", "8001=7780,3",
                    "8001=3321,4", "8001=3320,4", "8001=3322,15", "8001=21930,24", "8001=3365,9999", "8001=3361,9999",
                    "8001=4203,65206" }, dev.Log());
                // With no device at Device.Nobody the call returns false instead of throwing.
                Assert.False(Commands_Modbus.AutoTestMode(out t, Device.Nobody, Modbus.Port, 2000));
            }
        }

        [Theory]
        [InlineData("modbus")]
        [InlineData("udp")]
        [InlineData("tcp")]
        public void Reboot_RestartsTheDevice(string how)
        {
            using (var dev = Device.Start(Ip))
            {
                if (how == "modbus")
                    Assert.True(Commands_Modbus.RestartDevice(Ip, 2000));
                else if (how == "udp")
                    Commands_Debug.Reboot(Ip);
                else
                    Commands_AdobeFlash.Reboot(Ip);
                // The restart can land after the reboot call returns, so wait for it before
                // reading the log.
                dev.WaitFor(d => d.Restarts == 1);
                // Each route leaves exactly one entry: Modbus code 1110 with parameter 0, the UDP
                // text, or the TCP text.
                Assert.Equal(new[] { how == "modbus" ? "8001=1110,0" : how == "udp" ? "RESET!" : "[RR]" }, dev.Log());
                Assert.False(Commands_Modbus.RestartDevice(Device.Nobody, 2000));
            }
        }
    }
}

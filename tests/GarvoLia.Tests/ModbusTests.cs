using System;
using System.Net.Sockets;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // Modbus register and coil access.
    public class ModbusTests
    {
        const string Ip = "127.0.0.21";

        [Fact]
        public void Modbus_ReadsAndWritesRegistersAndCoils()
        {
            using (var dev = Device.Start(Ip))
            {
                dev.Set(100, 0x1234);
                dev.Set(101, 0x5678);
                dev.Set(102, 0xFFFF);
                dev.Set(103, 0xFFFE);
                Socket s;
                Assert.True(EthernetTransportLayer.ConnectTcp(out s, Ip, Modbus.Port, 2000));
                using (s)
                {
                    // err starts non-zero, so the 0 shows that a successful read resets it.
                    int err = 5;
                    Assert.Equal(0x1234, Modbus.ReadRegisterUInt16(s, 100, ref err));
                    Assert.Equal(0, err);
                    Assert.Equal(new ushort[] { 0x1234, 0x5678, 0xFFFF }, Modbus.ReadRegisters(s, 100, 3));
                    // The first register is the high word: 0x1234 and 0x5678 give 0x12345678.
                    Assert.Equal(0x12345678u, Modbus.ReadRegisterUInt32(s, 100, 101));
                    // 0xFFFF and 0xFFFE give 0xFFFFFFFE, which is -2 as a signed value.
                    Assert.Equal(-2, Modbus.ReadRegisterInt32(s, 102, 103));

                    // Only the low 16 bits are written: 70000 − 65536 = 4464.
                    Assert.Equal("99:4464", Modbus.WriteRegister(s, 100, 70000));
                    Assert.Equal(4464, dev.Registers[100]);

                    err = 5;
                    Assert.Equal("9:1", Modbus.WriteCoil(s, 10, 1, false, ref err));
                    Assert.Equal(0, err);
                    Assert.True(dev.Coils[10]);
                    Assert.Equal(1, Modbus.ReadCoil(s, 10));
                    Assert.Equal(1, Modbus.ReadCoilUInt16(s, 10));
                    Assert.Equal("9:1", Modbus.WriteCoil(s, 10, 0, false));
                    Assert.Equal(0, Modbus.ReadCoil(s, 10));
                    Assert.False(dev.Coils[10]);

                    // With the last argument true, the call returns "" without waiting for a
                    // reply, so the write is checked on the device afterwards.
                    Assert.Equal("", Modbus.WriteRegister(s, 101, 7, true));
                }
                dev.WaitFor(d => d.Registers[101] == 7);
            }
        }

        [Fact]
        public void Modbus_RefusesBadRequestsAndMissingSockets()
        {
            Socket s;
            Assert.False(EthernetTransportLayer.ConnectTcp(out s, Device.Nobody, Modbus.Port, 2000));
            Assert.Null(s);
            int err = 0;
            // With no socket, the result is 0 and err is set to -1.
            Assert.Equal(0, Modbus.ReadRegisterUInt16(null, 9001, ref err));
            Assert.Equal(-1, err);
            Assert.Null(Modbus.ReadRegisters(null, 9001, 1));
            Assert.Equal("WriteRegister: Socket == null ERROR!", Modbus.WriteCoil(null, 1, 1, false));
            // Unlike WriteCoil, which returns an error text for a null socket, WriteRegister
            // throws.
            Assert.Throws<Exception>(() => Modbus.WriteRegister(null, 8001, 1));

            using (var dev = Device.Start(Ip))
            {
                Assert.True(EthernetTransportLayer.ConnectTcp(out s, Ip, Modbus.Port, 2000));
                using (s)
                {
                    // A count must be 1 to 125, the Modbus limit for one register read. 0 and 126
                    // give null without a request.
                    Assert.Null(Modbus.ReadRegisters(s, 9001, 0));
                    Assert.Null(Modbus.ReadRegisters(s, 9001, 126));
                    Assert.Equal(3200, Modbus.ReadRegisters(s, 9001, 125)[0]);
                    // The device answers a read past register 9999 with an exception reply
                    Assert.Null(Modbus.ReadRegisters(s, 10000, 1));
                    err = 0;
                    // err becomes -1 when either of the two registers can't be read.
                    Modbus.ReadRegisterUInt32(s, 10000, 9001, ref err);
                    Assert.Equal(-1, err);
                }
            }
        }
    }
}

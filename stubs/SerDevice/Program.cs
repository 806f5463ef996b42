// Stand-in for the SER device: starts one or more stand-in devices on loopback addresses and runs until killed.
// Usage: mono SerDevice.exe 127.0.0.2 devices/SER-3200.txt [127.0.0.3 devices/SER-2408.txt ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace SerDeviceStub
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: SerDevice.exe <loopback ip> <device file> [<loopback ip> <device file> ...]");
                return 2;
            }
            var devices = new List<SerDevice>();
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    var d = new SerDevice(args[i], args[i + 1]);
                    d.Start();
                    devices.Add(d);
                    Console.WriteLine("{0}: {1} stand-in, FW {2:0.00} build {3}, listening on Modbus/TCP 502, FTP 21, HTTP 80, " +
                        "HTTPS 443, TCP 8080, UDP 1000, UDP 20034", d.Ip, d.Model, d.Registers[9006] / 100.0, d.Registers[9050]);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SerDevice: " + e.Message);
                foreach (SerDevice d in devices) d.Stop();
                return 1;
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

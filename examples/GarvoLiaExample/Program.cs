using System;
using System.Net.Sockets;
using GarvoLia;

namespace GarvoLiaExample
{
    /// <summary>
    /// Prints what the GarvoLia library reads from one SER device over Modbus/TCP:
    ///   mono GarvoLiaExample.exe 127.0.0.2
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Exit codes are 2 for usage, 1 when the device does not answer, and 0 otherwise.
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: GarvoLiaExample <device address>");
                return 2;
            }
            string ip = args[0];
            int port = Modbus.Port;
            int timeout = 3000;
            Socket s;

            string mac, app;
            // This first query doubles as a reachability check. If it fails, nothing else is
            // tried.
            if (!Commands_Modbus.GetMACandApp(ip, port, timeout, out mac, out app))
            {
                Console.WriteLine("No Modbus/TCP answer from " + ip);
                return 1;
            }
            Console.WriteLine("MAC:           " + mac);
            Console.WriteLine("App:           " + app);

            ushort model = 0, build = 0;
            double fw = 0;
            string catalog = "", dom = "", sn = "", hw = "", sdTotal = "", sdFree = "";
            Commands_Modbus.GetDeviceStatus(port, timeout, ip, ref model, ref catalog, ref dom, ref sn, ref hw,
                ref fw, ref build, ref sdTotal, ref sdFree);
            Console.WriteLine("Model:         {0} ({1})", model, catalog);
            Console.WriteLine("Serial:        {0}  DOM {1}  HW {2}", sn, dom, hw);
            Console.WriteLine("Firmware:      {0:0.00} Build {1}", fw, build);
            Console.WriteLine("SD card:       {0} bytes, {1} free", sdTotal, sdFree);

            string fwText = "", selfTest = "", ptpKey = "";
            ushort timeSource = 0, timeQuality = 0, timeSourceSetting = 0, portState = 0;
            Commands_Modbus.GetDeviceDiagnostics(out s, port, timeout, ip, ref model, ref catalog, ref dom, ref sn, ref hw,
                ref fwText, ref selfTest, ref sdTotal, ref sdFree, ref ptpKey,
                ref timeSource, ref timeQuality, ref timeSourceSetting, ref portState);
            Console.WriteLine("Self test:     " + selfTest);
            Console.WriteLine("PTP licence:   " + ptpKey);
            // Only the time source is turned into text. The setting and quality print as raw
            // numbers.
            Console.WriteLine("Time source:   {0}, setting {1}, quality {2}", PTPv2_Strings.GetTimeSource(timeSource),
                timeSourceSetting, timeQuality);

            string domain, state, clockClass, accuracy, source;
            int portConfig;
            Commands_Modbus.GetPtpStats(out s, ip, port, timeout, out domain, out state, out clockClass, out accuracy,
                out source, out portConfig);
            Console.WriteLine("PTP domain:    " + domain);
            Console.WriteLine("PTP state:     " + state);
            Console.WriteLine("Clock class:   " + clockClass);
            Console.WriteLine("Accuracy:      " + accuracy);
            Console.WriteLine("PTP source:    " + source);
            // Any value other than 1 or 2 prints as none.
            Console.WriteLine("Port config:   " + (portConfig == 1 ? "one-step" : portConfig == 2 ? "two-step" : "none"));

            // The timestamp gets a connection of its own, which is closed once the timestamp is
            // read.
            if (EthernetTransportLayer.ConnectTcp(out s, ip, port, timeout))
            {
                Console.WriteLine("Timestamp:     " + Commands_Modbus.GetCommandIFaceTimestamp(s));
                s.Close();
            }
            return 0;
        }
    }
}

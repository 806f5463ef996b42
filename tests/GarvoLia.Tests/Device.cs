using System;
using System.IO;
using System.Linq;
using System.Threading;
using SerDeviceStub;
using Xunit;

namespace GarvoLia.Tests
{
    // Starts the stand-in device (stubs/SerDevice) for one test; addresses 127.0.0.20-127.0.0.39 only.
    static class Device
    {
        public const string Nobody = "127.0.0.39";   // no device ever listens here

        public static SerDevice Start(string ip, string model = "SER-3200")
        {
            SerDevice d = new SerDevice(ip, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices", model + ".txt"));
            d.RestartMilliseconds = 300;
            d.Start();
            return d;
        }

        public static void Set(this SerDevice d, int register, int value)
        {
            d.Registers[register] = (ushort)value;
        }

        public static string[] Log(this SerDevice d)
        {
            return d.Commands.ToArray();
        }

        /// <summary>Waits until the device's command log satisfies the condition (UDP and restarts arrive late).</summary>
        public static void WaitFor(this SerDevice d, Func<SerDevice, bool> done, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done(d) && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(done(d), "device state: " + string.Join(" | ", d.Log()));
        }
    }

    // Runs a worker's reports at once, in order, on the worker's own thread, as a caller's message loop would in turn
    class InlineContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { d(state); }
    }
}

using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvoLia;
using Xunit;

namespace GarvoLia.Tests
{
    // Output test loops on a BackgroundWorker, with OutputConfig and ProgressStatus.Wait.
    public class OutputLoopTests
    {
        const string Ip = "127.0.0.25";

        /// <summary>Runs the loop as a caller's worker does; cancels after cancelAfter reports (0: never).</summary>
        static string[] Run(Action<BackgroundWorker, DoWorkEventArgs> loop, OutputConfig cfg, int cancelAfter, out bool cancelled)
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            var reports = new ConcurrentQueue<string>();
            var finished = new ManualResetEvent(false);
            bool wasCancelled = false;
            worker.DoWork += (s, e) => loop((BackgroundWorker)s, e);
            worker.ProgressChanged += (s, e) =>
            {
                reports.Enqueue(e.ProgressPercentage + "/" + e.UserState);
                // Count is at least 1 after the enqueue, so cancelAfter 0 never cancels.
                if (reports.Count == cancelAfter) worker.CancelAsync();
            };
            worker.RunWorkerCompleted += (s, e) => { wasCancelled = e.Cancelled; finished.Set(); };
            // Reports are handled in order on the worker's thread, so a cancel takes effect at once
            Task.Run(() => { SynchronizationContext.SetSynchronizationContext(new InlineContext()); worker.RunWorkerAsync(cfg); });
            // A loop that never ends fails here after 15 s instead of hanging the run.
            Assert.True(finished.WaitOne(15000));
            cancelled = wasCancelled;
            return reports.ToArray();
        }

        [Fact]
        public void OutputTest_PulsesTheOutputWithGrowingTimesUntilCancelled()
        {
            bool cancelled;
            using (var dev = Device.Start(Ip))
            {
                string[] reports = Run(Commands_Modbus.OutputTest,
                    new OutputConfig(Ip, Modbus.Port, 2000, 3, 0.05, 0.05, 0.1, 0.0, 0.02, 0.02, 0.01), 5, out cancelled);
                Assert.True(cancelled);
                // Reports alternate 50 and 100, with the user state stepping between 0 and 20.
                Assert.Equal(new[] { "50/0", "100/0", "50/20", "100/20", "50/0" }, reports.Take(5));
                string[] log = dev.Log();
                // The range allows for writes that land between the fifth report and the loop
                // seeing the cancel.
                Assert.InRange(log.Length, 9, 11);
                // Writes alternate, starting with 3321, all with the same last argument 3.
                Assert.All(log.Select((c, i) => c == (i % 2 == 0 ? "8001=3321,3" : "8001=3320,3")), Assert.True);
            }
            // An unreachable device ends the loop with no reports, and the run is not marked
            // cancelled.
            Assert.Empty(Run(Commands_Modbus.OutputTest, new OutputConfig(Device.Nobody, Modbus.Port, 1000, 3, 1, 1, 1, 1, 1, 1, 1), 1, out cancelled));
            Assert.False(cancelled);
        }

        [Theory]
        [InlineData(0, new[] { 1, 2, 3 })]
        [InlineData(1, new[] { 3, 2, 1 })]
        public void OutputMaskCounter_StepsTheMaskToTheEnd(int countDown, int[] masks)
        {
            using (var dev = Device.Start(Ip))
            {
                bool cancelled;
                string[] reports = Run(Commands_Modbus.OutputMaskCounter,
                    new OutputConfig(Ip, Modbus.Port, 2000, 0, 1, countDown, 3, 0, 0, 0, 10), 0, out cancelled);
                // There is no cancel request, yet once the mask reaches its end the run finishes
                // marked cancelled.
                Assert.True(cancelled);
                // countDown 0 steps the mask 1, 2, 3; countDown 1 steps it 3, 2, 1, one write per
                // step.
                Assert.Equal(masks.Select(m => "8001=3322," + m), dev.Log());
                Assert.Equal(masks.Length, reports.Length);
                Assert.All(reports, r => Assert.Matches(@"^0/\d\d/\d\d/\d{4} \d\d:\d\d:\d\d\.\d{9} ", r));
            }
        }
    }
}

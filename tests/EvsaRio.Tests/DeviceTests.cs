/*
 * Runs DaedalosDevice over a socat pty pair against TesterSimulator, which is taken from the
 * simulator assembly under the extern alias. xUnit builds a new DeviceTests for every test, so
 * each test gets its own pair, simulator and device, and Dispose tears them down. Device events
 * feed a reading queue and one-shot completion sources. The tests await these, always bounded by
 * TimeoutAfter(Patience). DeviceLinkTests uses no simulator: it writes raw frames into the port by
 * hand to test timeouts and framing.
 */
extern alias simulator;
using System;
using System.Collections.Concurrent;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using simulator::DaedalosSimulator;
using EvsaRio.SDK.Commands;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.SDK.Device;
using EvsaRio.SDK.Extensions;
using EvsaRio.SDK.Packets;
using EvsaRio.WPF.Helpers;
using Xunit;

namespace EvsaRio.Tests
{
    /// <summary>
    /// DaedalosDevice against the tester's stand-in, joined by a socat pty pair.
    /// </summary>
    public sealed class DeviceTests : IDisposable
    {
        /// <summary>
        /// Every await is bounded by this, so a lost answer fails the test instead of hanging the
        /// run.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);
        private readonly PtyPair _pair = new PtyPair();
        private readonly TesterSimulator _tester;
        private readonly DaedalosDevice _device = new DaedalosDevice();
        /// <summary>
        /// Readings are kept in arrival order. ToList later takes a snapshot for comparison.
        /// </summary>
        private readonly BlockingCollection<Measurement> _readings = new BlockingCollection<Measurement>();
        /// <summary>
        /// The reading event fires many times, so the handlers use TrySetResult: the first call
        /// completes the task and later ones are ignored, where SetResult would throw.
        /// </summary>
        private readonly TaskCompletionSource<bool> _firstReading = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<bool> _done = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<string> _error = new TaskCompletionSource<string>();

        public DeviceTests()
        {
            // The simulator owns end B and the device owns end A, so everything one writes is read
            // by the other.
            _tester = new TesterSimulator(_pair.B);
            _tester.Start();
            // The handlers are attached after Start. No test sends anything before the constructor
            // returns, so no event can be missed.
            Assert.True(_device.Start(_pair.A, 115200));
            _device.OnTestMeasurementReceived += (s, e) =>
            {
                _readings.Add(e.Measurement);
                _firstReading.TrySetResult(true);
            };
            _device.OnTestDoneReceived += (s, e) => _done.TrySetResult(true);
            _device.OnTestErrorReceived += (s, e) => _error.TrySetResult(e.Message);
        }

        /// <summary>
        /// The pair is disposed last because killing socat removes the ptys that the device and the
        /// simulator still hold open.
        /// </summary>
        public void Dispose()
        {
            _device.Dispose();
            _tester.Dispose();
            _pair.Dispose();
        }

        /// <summary>
        /// Every sweep test starts through here, so the tester always has the settings before it is
        /// told to start.
        /// </summary>
        private async Task StartAsync(TestSettings settings)
        {
            await _device.SendGetSettingsRequestAsync(settings).TimeoutAfter(Patience);
            await _device.SendStartTestRequestAsync().TimeoutAfter(Patience);
        }

        [Fact]
        public async Task IdleTesterReportsNormal()
        {
            var response = await _device.SendGetStatusRequestAsync().TimeoutAfter(Patience);
            Assert.Equal(StatusCodes.Normal, response.StatusCode);
        }

        [Fact]
        public async Task LibraryIsReadEntryByEntry()
        {
            var info = await _device.SendGetLibraryInfoRequestAsync().TimeoutAfter(Patience);
            Assert.True(info.NumberOfEntries >= 2);
            var tubes = new LibraryDataResponse[info.NumberOfEntries];
            for (var i = 0; i < tubes.Length; i++)
                tubes[i] = await _device.SendGetLibraryDataRequestAsync(i).TimeoutAfter(Patience);

            Assert.Equal(tubes.Length, tubes.Select(t => t.TubeName).Distinct().Count());
            Assert.Contains(tubes, t => t.TubeInfo.IsDual == 1);
            Assert.Contains(tubes, t => t.TubeInfo.IsDual == 0);
            Assert.All(tubes, t => Assert.True(t.TubeInfo.MaxPlateVolts > 0 && t.TubeInfo.MaxCathodeMa > 0 && t.TubeInfo.HeatingSeconds > 0));
        }

        [Fact]
        public async Task SweepSendsEveryPointVoltageMajorThenDone()
        {
            var settings = new TestSettings { TubeIdx = 0, PartToTest = PartToTest.FirstHalf, VminVolts = 100, VmaxVolts = 250, VStepVolts = 100, IminMa = 1, ImaxMa = 3, IStepMa = 1 };
            await StartAsync(settings);
            await _done.Task.TimeoutAfter(Patience);

            // Voltages 100..250 step 100 give 100, 200, 250, and currents 1..3 step 1 give 1, 2,
            // 3. Voltage-major pairing then gives nine points, (100,1), (100,2), (100,3), (200,1)
            // and so on, numbered 1 to 9.
            var voltages = CalculateRange.Range(settings.VminVolts, settings.VmaxVolts, settings.VStepVolts).ToList();
            var currents = CalculateRange.Range(settings.IminMa, settings.ImaxMa, settings.IStepMa).ToList();
            var expected = voltages.SelectMany(v => currents.Select(c => (v, c))).ToList();
            var readings = _readings.ToList();
            Assert.Equal(expected, readings.Select(m => (m.Voltage.Value, m.Current.Value)));
            Assert.Equal(Enumerable.Range(1, expected.Count), readings.Select(m => m.Number.Value));
            Assert.All(readings, m => Assert.True(m.Gm > 0));
            // Gm rises with the current at a fixed voltage.
            Assert.True(readings[2].Gm > readings[0].Gm);
            // Once the sweep has reported done, the tester must be idle again.
            Assert.Equal(StatusCodes.Normal, (await _device.SendGetStatusRequestAsync().TimeoutAfter(Patience)).StatusCode);
        }

        [Fact]
        public async Task TesterIsBusyDuringASweepUntilAnAbortStopsIt()
        {
            // 0..300 V in 1 V steps times 1..60 mA gives 301 × 60 = 18060 points. That keeps the
            // sweep running long enough to ask for status in the middle of it.
            await StartAsync(new TestSettings { TubeIdx = 1, VminVolts = 0, VmaxVolts = 300, VStepVolts = 1, IminMa = 1, ImaxMa = 60, IStepMa = 1 });
            await _firstReading.Task.TimeoutAfter(Patience);
            Assert.Equal(StatusCodes.TestInProgress, (await _device.SendGetStatusRequestAsync().TimeoutAfter(Patience)).StatusCode);

            var answer = await _device.SendAbortTestRequestAsync().TimeoutAfter(Patience);
            Assert.False(string.IsNullOrEmpty(answer.Message));
            // A reading already in flight when the abort was answered may still arrive, so one
            // extra is allowed. More than one, or a done event, would mean the sweep went on.
            var count = _readings.Count;
            await Task.Delay(300);
            Assert.InRange(_readings.Count, count, count + 1);
            Assert.False(_done.Task.IsCompleted);
            Assert.Equal(StatusCodes.Normal, (await _device.SendGetStatusRequestAsync().TimeoutAfter(Patience)).StatusCode);
        }

        [Fact]
        public async Task SettingsBeyondTheTubeAreRefusedWithAReason()
        {
            // The refusal comes back as an error event rather than a response. Its message must
            // name the out-of-range 400 V, and no reading may have been sent.
            await StartAsync(new TestSettings { TubeIdx = 0, VminVolts = 100, VmaxVolts = 400, VStepVolts = 10, IminMa = 1, ImaxMa = 2, IStepMa = 1 });
            Assert.Contains("400", await _error.Task.TimeoutAfter(Patience));
            Assert.Empty(_readings);
        }
    }

    /// <summary>
    /// DaedalosDevice against a port whose other end the test writes by hand.
    /// </summary>
    public class DeviceLinkTests
    {
        [Fact]
        public async Task NoAnswerTimesOut()
        {
            // Nothing listens on end B, so the status request never gets an answer. The
            // TimeoutAfter wrapper must turn that into a TimeoutException within 300 ms.
            using (var pair = new PtyPair())
            using (var device = new DaedalosDevice())
            {
                Assert.True(device.Start(pair.A, 115200));
                await Assert.ThrowsAsync<TimeoutException>(() => device.SendGetStatusRequestAsync().TimeoutAfter(TimeSpan.FromMilliseconds(300)));
            }
        }

        [Fact]
        public async Task CorruptFrameIsDroppedAndASplitFrameIsJoined()
        {
            using (var pair = new PtyPair())
            using (var device = new DaedalosDevice())
            using (var tester = new SerialPort(pair.B, 115200))
            {
                tester.Open();
                Assert.True(device.Start(pair.A, 115200));
                // The request is sent before any bytes are written, so its task is waiting while
                // the frames below arrive.
                var response = device.SendGetStatusRequestAsync();

                // Every bit of the frame's last byte is flipped, so the frame must fail its check.
                // It carries TestInProgress, so if it were accepted, the final status would not be
                // Normal.
                var corrupt = new StatusResponse { Command = Command.GetStatus, StatusCode = StatusCodes.TestInProgress }.ToFrame();
                corrupt[corrupt.Length - 1] ^= 0xFF;
                tester.Write(corrupt, 0, corrupt.Length);
                var good = new StatusResponse { Command = Command.GetStatus, StatusCode = StatusCodes.Normal }.ToFrame();
                // The good frame arrives in two writes with a pause between them. The task must
                // still be pending after the first three bytes, which shows a partial frame
                // completes nothing. Only the second write may complete it.
                tester.Write(good, 0, 3);
                await Task.Delay(100);
                Assert.False(response.IsCompleted);
                tester.Write(good, 3, good.Length - 3);

                Assert.Equal(StatusCodes.Normal, (await response.TimeoutAfter(TimeSpan.FromSeconds(10))).StatusCode);
            }
        }
    }
}

// Stand-in for the Daedalos tester (a device that can't be had here): a small tube library, the
// status, settings, start and abort requests, and a sweep whose Gm follows a simple tube law.
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using EvsaRio.SDK.Commands;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.SDK.Packets;
using EvsaRio.WPF.Helpers;

namespace DaedalosSimulator
{
    public class TesterSimulator : IDisposable
    {
        /// <summary>
        /// A library entry with the constants of its tube law: the plate current follows
        /// I = K (Vg + Va/mu)^1.5, so Gm = 1.5 K^(2/3) I^(1/3), and Gm falls off below the knee
        /// voltage as 1 - e^(-Va/knee).
        /// </summary>
        private class Tube
        {
            public string Name;
            public TubeData Data;
            public double Perveance;
            public double KneeVolts;
        }

        private static readonly Tube[] Library =
        {
            new Tube
            {
                Name = "ECC83", Perveance = 1.0, KneeVolts = 50,
                Data = new TubeData { SocketNr = 1, IsDual = 1, HeaterConnectedToCathode = 0, HeatingSeconds = 20, FilamentMilliVolts = 12600, FilamentMinCur = 140, FilamentTypCur = 150, FilamentMaxCur = 160, MaxCathodeMa = 8, MaxPlateVolts = 300, MaxPwrMW = 1000 }
            },
            new Tube
            {
                Name = "EL84", Perveance = 3.0, KneeVolts = 40,
                Data = new TubeData { SocketNr = 2, IsDual = 0, HeaterConnectedToCathode = 0, HeatingSeconds = 30, FilamentMilliVolts = 6300, FilamentMinCur = 700, FilamentTypCur = 760, FilamentMaxCur = 820, MaxCathodeMa = 65, MaxPlateVolts = 300, MaxPwrMW = 12000 }
            }
        };

        private readonly SerialPort _port;
        private readonly object _writeLock = new object();
        private TestSettings _settings;
        private CancellationTokenSource _test;
        private Thread _reader;

        /// <summary>The pause between two readings of a sweep.</summary>
        private const int PointMilliseconds = 20;

        public TesterSimulator(string portName)
        {
            _port = new SerialPort(portName, 115200);
        }

        public void Start()
        {
            _port.Open();
            _reader = new Thread(() => FrameReader.Pump(_port, Handle)) { IsBackground = true };
            _reader.Start();
        }

        public void Dispose()
        {
            _test?.Cancel();
            _port.Close();
            _reader?.Join();
        }

        private void Send(Packet packet)
        {
            var frame = packet.ToFrame();
            lock (_writeLock)
                _port.Write(frame, 0, frame.Length);
        }

        private StatusResponse Status(Command command) =>
            new StatusResponse { Command = command, StatusCode = _test != null ? StatusCodes.TestInProgress : StatusCodes.Normal };

        private void Handle(Command command, byte[] payload)
        {
            switch (command)
            {
                case Command.GetStatus:
                    Send(Status(command));
                    break;
                case Command.GetLibraryInfo:
                    Send(new LibraryInfoResponse { Command = command, NumberOfEntries = Library.Length });
                    break;
                case Command.GetLibraryData:
                    var tube = Library[Packet.Parse<GetLibraryDataRequest>(command, payload).Index % Library.Length];
                    Send(new LibraryDataResponse { Command = command, TubeName = tube.Name, TubeInfo = tube.Data });
                    break;
                case Command.SetSettings:
                    _settings = Packet.Parse<SettingsRequest>(command, payload).Settings;
                    Send(Status(command));
                    break;
                case Command.StartTest:
                    StartTest();
                    break;
                case Command.AbortTest:
                    var running = Interlocked.Exchange(ref _test, null);
                    running?.Cancel();
                    Send(new MessagePacket { Command = Command.AbortTest, Message = running != null ? "Test aborted on request." : "No test was running." });
                    break;
            }
        }

        private void StartTest()
        {
            var error = Refusal(_settings);
            if (error != null || _test != null)
            {
                Send(Status(Command.StartTest));
                Send(new MessagePacket { Command = Command.TestError, Message = error ?? "A test is already running." });
                return;
            }
            var test = new CancellationTokenSource();
            _test = test;
            Send(Status(Command.StartTest));
            var settings = _settings;
            new Thread(() => Sweep(Library[settings.TubeIdx], settings, test)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Why the settings can't be run on their tube, or null when they can.
        /// </summary>
        private static string Refusal(TestSettings settings)
        {
            if (settings == null)
                return "No test settings were received.";
            if (settings.TubeIdx < 0 || settings.TubeIdx >= Library.Length)
                return $"Tube {settings.TubeIdx} is not in the library.";
            var tube = Library[settings.TubeIdx].Data;
            if (settings.VmaxVolts > tube.MaxPlateVolts)
                return $"Maximum voltage {settings.VmaxVolts} V is above the tube's {tube.MaxPlateVolts} V.";
            if (settings.ImaxMa > tube.MaxCathodeMa)
                return $"Maximum current {settings.ImaxMa} mA is above the tube's {tube.MaxCathodeMa} mA.";
            if (settings.VStepVolts <= 0 || settings.IStepMa <= 0)
                return "The voltage and current steps must be above zero.";
            return null;
        }

        private void Sweep(Tube tube, TestSettings settings, CancellationTokenSource test)
        {
            Send(new MessagePacket { Command = Command.TestMessage, Message = $"Heating {tube.Name} ({tube.Data.HeatingSeconds} s)..." });
            Send(new MessagePacket { Command = Command.TestMessage, Message = "Sweeping..." });
            var currents = CalculateRange.Range(settings.IminMa, settings.ImaxMa, settings.IStepMa).ToList();
            var number = 1;
            foreach (var voltage in CalculateRange.Range(settings.VminVolts, settings.VmaxVolts, settings.VStepVolts))
            {
                foreach (var current in currents)
                {
                    if (test.Token.WaitHandle.WaitOne(PointMilliseconds))
                        return;
                    // Unlike a real tester, which measures Gm on the tube in its socket, this stub
                    // computes Gm from the tube's Perveance and KneeVolts, so a run with the same
                    // tube and settings always gives the same readings.
                    var gm = 1.5 * Math.Pow(tube.Perveance, 2.0 / 3) * Math.Pow(current, 1.0 / 3) * (1 - Math.Exp(-voltage / tube.KneeVolts));
                    Send(new MeasurementPacket { Command = Command.TestMeasurement, Measurement = new Measurement { Number = number++, Voltage = voltage, Current = current, Gm = (float)gm } });
                }
            }
            if (Interlocked.CompareExchange(ref _test, null, test) == test)
                Send(new Packet(Command.TestDone));
        }
    }
}

/*
 * Matches replies to requests over a serial port. SendAsync records each request in _pending under
 * _lock and writes its frame. Dispatch is called on the reader thread for every frame; it
 * completes the oldest waiting request with the same command, or else raises the matching event.
 * Stop closes the port, waits for the reader and fails whatever is still waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using EvsaRio.SDK.Commands;
using EvsaRio.SDK.Data;
using EvsaRio.SDK.EventArguments;
using EvsaRio.SDK.Packets;

namespace EvsaRio.SDK.Device
{
    /// <summary>
    /// The link to a tester on a serial port. Each request's task completes with the next frame
    /// that carries its command; the frames the tester sends by itself raise the events, on the
    /// link's reading thread.
    /// </summary>
    public class DaedalosDevice : IDisposable
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Kept in send order, so two requests for the same command get their replies in the order
        /// they were sent.
        /// </summary>
        private readonly List<KeyValuePair<Command, TaskCompletionSource<byte[]>>> _pending = new List<KeyValuePair<Command, TaskCompletionSource<byte[]>>>();
        private SerialPort _port;
        private Thread _reader;

        public event EventHandler<TestMessageEventArgs> OnTestMessageReceived;
        public event EventHandler<TestMeasurementEventArgs> OnTestMeasurementReceived;
        public event EventHandler<TestMessageEventArgs> OnTestAbortReceived;
        public event EventHandler<TestMessageEventArgs> OnTestErrorReceived;
        public event EventHandler OnTestDoneReceived;

        public bool IsPortOpen => _port != null && _port.IsOpen;

        public bool Start(string portName, int baudRate)
        {
            // Closes any earlier connection first and fails its waiting requests.
            Stop();
            var port = new SerialPort(portName, baudRate);
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                port.Dispose();
                // _port stays null from the Stop above, so the device is left stopped.
                return false;
            }
            _port = port;
            // The thread reads the local port, not the field, so clearing _port does not redirect
            // it.
            _reader = new Thread(() => FrameReader.Pump(port, Dispatch)) { IsBackground = true, Name = "DaedalosDevice " + portName };
            _reader.Start();
            return true;
        }

        public void Stop()
        {
            var port = _port;
            _port = null;
            if (port != null)
            {
                port.Close();
                // Stop may run on the reader thread, for example from an event handler, and a
                // thread cannot join itself.
                if (_reader != Thread.CurrentThread)
                    _reader.Join();
            }
            lock (_lock)
            {
                foreach (var pending in _pending)
                    pending.Value.TrySetException(new IOException("The port was closed."));
                _pending.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public async Task<StatusResponse> SendGetStatusRequestAsync() =>
            await SendAsync<StatusResponse>(new Packet(Command.GetStatus));

        public async Task<LibraryInfoResponse> SendGetLibraryInfoRequestAsync() =>
            await SendAsync<LibraryInfoResponse>(new Packet(Command.GetLibraryInfo));

        public async Task<LibraryDataResponse> SendGetLibraryDataRequestAsync(int index) =>
            await SendAsync<LibraryDataResponse>(new GetLibraryDataRequest { Index = index });

        /// <summary>
        /// Sends the settings for the next test; the tester answers with its status.
        /// </summary>
        public async Task<StatusResponse> SendGetSettingsRequestAsync(TestSettings settings) =>
            await SendAsync<StatusResponse>(new SettingsRequest { Settings = settings });

        public async Task<StatusResponse> SendStartTestRequestAsync() =>
            await SendAsync<StatusResponse>(new Packet(Command.StartTest));

        /// <summary>
        /// The tester's AbortTest reply completes this request, so OnTestAbortReceived is raised
        /// only for aborts that no pending request is waiting for.
        /// </summary>
        public async Task<MessagePacket> SendAbortTestRequestAsync() =>
            await SendAsync<MessagePacket>(new Packet(Command.AbortTest));

        private async Task<T> SendAsync<T>(Packet request) where T : Packet, new()
        {
            var port = _port;
            if (port == null || !port.IsOpen)
                throw new InvalidOperationException("The port is not open.");
            // Keeps TrySetResult in Dispatch from running the awaiting code on the reader thread.
            var response = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_lock)
                _pending.Add(new KeyValuePair<Command, TaskCompletionSource<byte[]>>(request.Command, response));
            var frame = request.ToFrame();
            port.Write(frame, 0, frame.Length);
            return Packet.Parse<T>(request.Command, await response.Task.ConfigureAwait(false));
        }

        private void Dispatch(Command command, byte[] payload)
        {
            TaskCompletionSource<byte[]> response = null;
            lock (_lock)
            {
                var index = _pending.FindIndex(p => p.Key == command);
                if (index >= 0)
                {
                    response = _pending[index].Value;
                    _pending.RemoveAt(index);
                }
            }
            // The lock is released first, so continuations and handlers never run while holding
            // it.
            if (response != null)
            {
                response.TrySetResult(payload);
                return;
            }

            // Unmatched frames with any other command are dropped.
            switch (command)
            {
                case Command.TestMessage:
                    OnTestMessageReceived?.Invoke(this, new TestMessageEventArgs { Message = Packet.Parse<MessagePacket>(command, payload).Message });
                    break;
                case Command.TestMeasurement:
                    OnTestMeasurementReceived?.Invoke(this, new TestMeasurementEventArgs { Measurement = Packet.Parse<MeasurementPacket>(command, payload).Measurement });
                    break;
                case Command.AbortTest:
                    OnTestAbortReceived?.Invoke(this, new TestMessageEventArgs { Message = Packet.Parse<MessagePacket>(command, payload).Message });
                    break;
                case Command.TestError:
                    OnTestErrorReceived?.Invoke(this, new TestMessageEventArgs { Message = Packet.Parse<MessagePacket>(command, payload).Message });
                    break;
                case Command.TestDone:
                    OnTestDoneReceived?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
    }
}

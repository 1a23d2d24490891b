using System;
using System.Collections.Generic;
using System.IO.Ports;
using EvsaRio.SDK.Commands;

namespace EvsaRio.SDK.Packets
{
    /// <summary>
    /// Joins the bytes of a stream into whole frames. A frame split across reads waits for the
    /// rest; a frame with a bad length or checksum is dropped and the search goes on from the
    /// byte after its start.
    /// </summary>
    public class FrameReader
    {
        private readonly List<byte> _buffer = new List<byte>();

        /// <summary>
        /// Reads the port until it is closed, handing on each whole frame. The reads wait with no
        /// timeout: closing the port ends them, and no read is given up while bytes arrive.
        /// </summary>
        public static void Pump(SerialPort port, Action<Command, byte[]> handle)
        {
            var frames = new FrameReader();
            var buffer = new byte[256];
            while (port.IsOpen)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                    return;
                }
                foreach (var frame in frames.Append(buffer, count))
                    handle(frame.Key, frame.Value);
            }
        }

        public List<KeyValuePair<Command, byte[]>> Append(byte[] data, int count)
        {
            for (var i = 0; i < count; i++)
                _buffer.Add(data[i]);

            var frames = new List<KeyValuePair<Command, byte[]>>();
            while (true)
            {
                var start = _buffer.IndexOf(Packet.StartByte);
                if (start < 0)
                {
                    _buffer.Clear();
                    return frames;
                }
                _buffer.RemoveRange(0, start);
                if (_buffer.Count < 4)
                    return frames;

                var length = _buffer[2] | (_buffer[3] << 8);
                if (length > Packet.MaxPayload)
                {
                    _buffer.RemoveAt(0);
                    continue;
                }
                if (_buffer.Count < length + 5)
                    return frames;

                var frame = _buffer.GetRange(0, length + 5).ToArray();
                if (Packet.Checksum(frame, 1, length + 3) != frame[length + 4])
                {
                    _buffer.RemoveAt(0);
                    continue;
                }
                _buffer.RemoveRange(0, length + 5);
                var payload = new byte[length];
                System.Array.Copy(frame, 4, payload, 0, length);
                frames.Add(new KeyValuePair<Command, byte[]>((Command)frame[1], payload));
            }
        }
    }
}

using System.IO;
using System.Text;
using EvsaRio.SDK.Commands;

namespace EvsaRio.SDK.Packets
{
    /// <summary>
    /// A packet in either direction. On the wire it is one frame:
    /// 0xA5, command, payload length (2 bytes, little endian), payload, checksum (the low byte of
    /// the sum of command, length and payload bytes).
    /// </summary>
    public class Packet
    {
        public const byte StartByte = 0xA5;
        public const int MaxPayload = 1024;

        public Command Command { get; set; }

        public Packet()
        {
        }

        public Packet(Command command)
        {
            Command = command;
        }

        protected virtual void Write(BinaryWriter writer)
        {
        }

        protected virtual void Read(BinaryReader reader)
        {
        }

        public byte[] ToFrame()
        {
            var payload = new MemoryStream();
            using (var writer = new BinaryWriter(payload, Encoding.UTF8))
                Write(writer);
            var body = payload.ToArray();
            var frame = new byte[body.Length + 5];
            frame[0] = StartByte;
            frame[1] = (byte)Command;
            frame[2] = (byte)body.Length;
            frame[3] = (byte)(body.Length >> 8);
            body.CopyTo(frame, 4);
            frame[frame.Length - 1] = Checksum(frame, 1, frame.Length - 2);
            return frame;
        }

        public static byte Checksum(byte[] data, int offset, int count)
        {
            byte sum = 0;
            for (var i = offset; i < offset + count; i++)
                sum += data[i];
            return sum;
        }

        /// <summary>
        /// Reads a packet of type T from a frame's payload.
        /// </summary>
        public static T Parse<T>(Command command, byte[] payload) where T : Packet, new()
        {
            var packet = new T { Command = command };
            using (var reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8))
                packet.Read(reader);
            return packet;
        }
    }
}

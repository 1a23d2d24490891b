/*
 * Reply packets decoded by Packet's Read overrides: a status byte, a library size, one library
 * entry, a text, and one measurement reading. Each Write mirrors its Read field for field. None
 * declares a constructor, so each has a parameterless one, which SendAsync's new() constraint
 * requires.
 */
using System.IO;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;

namespace EvsaRio.SDK.Packets
{
    /// <summary>
    /// The tester's state; it answers status, settings and start requests.
    /// </summary>
    public class StatusResponse : Packet
    {
        public StatusCodes StatusCode { get; set; }

        protected override void Write(BinaryWriter writer) => writer.Write((byte)StatusCode);

        /// <summary>
        /// The byte is cast without a check, so a code outside StatusCodes becomes an unnamed enum
        /// value rather than an error.
        /// </summary>
        protected override void Read(BinaryReader reader) => StatusCode = (StatusCodes)reader.ReadByte();
    }

    public class LibraryInfoResponse : Packet
    {
        public int NumberOfEntries { get; set; }

        protected override void Write(BinaryWriter writer) => writer.Write((ushort)NumberOfEntries);

        /// <summary>
        /// Read as an unsigned 16-bit count, 0 to 65535.
        /// </summary>
        protected override void Read(BinaryReader reader) => NumberOfEntries = reader.ReadUInt16();
    }

    public class LibraryDataResponse : Packet
    {
        public string TubeName { get; set; }
        public TubeData TubeInfo { get; set; }

        protected override void Write(BinaryWriter writer)
        {
            // BinaryWriter writes the name as UTF-8 with a 7-bit-encoded length prefix, and
            // ReadString expects the same.
            writer.Write(TubeName);
            writer.Write(TubeInfo.SocketNr);
            writer.Write(TubeInfo.IsDual);
            writer.Write(TubeInfo.HeaterConnectedToCathode);
            writer.Write(TubeInfo.HeatingSeconds);
            writer.Write(TubeInfo.FilamentMilliVolts);
            writer.Write(TubeInfo.FilamentMinCur);
            writer.Write(TubeInfo.FilamentTypCur);
            writer.Write(TubeInfo.FilamentMaxCur);
            writer.Write(TubeInfo.MaxCathodeMa);
            writer.Write(TubeInfo.MaxPlateVolts);
            writer.Write(TubeInfo.MaxPwrMW);
        }

        protected override void Read(BinaryReader reader)
        {
            TubeName = reader.ReadString();
            // After the name come five Int32, four Single and two Int32 fields, 44 bytes, in
            // exactly this order.
            TubeInfo = new TubeData
            {
                SocketNr = reader.ReadInt32(),
                IsDual = reader.ReadInt32(),
                HeaterConnectedToCathode = reader.ReadInt32(),
                HeatingSeconds = reader.ReadInt32(),
                FilamentMilliVolts = reader.ReadInt32(),
                FilamentMinCur = reader.ReadSingle(),
                FilamentTypCur = reader.ReadSingle(),
                FilamentMaxCur = reader.ReadSingle(),
                MaxCathodeMa = reader.ReadSingle(),
                MaxPlateVolts = reader.ReadInt32(),
                MaxPwrMW = reader.ReadInt32()
            };
        }
    }

    /// <summary>
    /// A text from the tester: a progress message, the reason for an error, or the answer to an
    /// abort.
    /// </summary>
    public class MessagePacket : Packet
    {
        public string Message { get; set; }

        /// <summary>
        /// Message must be set, because BinaryWriter.Write(string) throws on null.
        /// </summary>
        protected override void Write(BinaryWriter writer) => writer.Write(Message);

        protected override void Read(BinaryReader reader) => Message = reader.ReadString();
    }

    public class MeasurementPacket : Packet
    {
        public Measurement Measurement { get; set; }

        protected override void Write(BinaryWriter writer)
        {
            writer.Write(Measurement.Number.Value);
            writer.Write(Measurement.Voltage.Value);
            writer.Write(Measurement.Current.Value);
            writer.Write(Measurement.Gm.Value);
        }

        protected override void Read(BinaryReader reader)
        {
            // A reading is 16 bytes: number and voltage as Int32, current and Gm as Single.
            Measurement = new Measurement
            {
                Number = reader.ReadInt32(),
                Voltage = reader.ReadInt32(),
                Current = reader.ReadSingle(),
                Gm = reader.ReadSingle()
            };
        }
    }
}

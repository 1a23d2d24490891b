/*
 * Request packets whose payloads go through overrides of Packet's Write and Read. Each Read must
 * take exactly the fields, widths and order that its Write gives.
 */
using System.IO;
using EvsaRio.SDK.Commands;
using EvsaRio.SDK.Data;

namespace EvsaRio.SDK.Packets
{
    public class GetLibraryDataRequest : Packet
    {
        public int Index { get; set; }

        public GetLibraryDataRequest() : base(Command.GetLibraryData)
        {
        }

        /// <summary>
        /// The index goes out as 16 bits, so it must lie in 0 to 65535; any other int keeps only
        /// its low bits, so 65536 becomes 0 and -1 becomes 65535.
        /// </summary>
        protected override void Write(BinaryWriter writer) => writer.Write((ushort)Index);

        protected override void Read(BinaryReader reader) => Index = reader.ReadUInt16();
    }

    public class SettingsRequest : Packet
    {
        public TestSettings Settings { get; set; }

        public SettingsRequest() : base(Command.SetSettings)
        {
        }

        protected override void Write(BinaryWriter writer)
        {
            writer.Write((ushort)Settings.TubeIdx);
            writer.Write((byte)Settings.PartToTest);
            writer.Write(Settings.VminVolts);
            writer.Write(Settings.VmaxVolts);
            writer.Write(Settings.VStepVolts);
            writer.Write(Settings.IminMa);
            writer.Write(Settings.ImaxMa);
            writer.Write(Settings.IStepMa);
        }

        protected override void Read(BinaryReader reader)
        {
            // Read takes a 16-bit tube index, a one-byte part, three Int32 voltages and three
            // Single currents, 27 bytes in all, so Write's fields must have these types.
            Settings = new TestSettings
            {
                TubeIdx = reader.ReadUInt16(),
                PartToTest = (Constants.PartToTest)reader.ReadByte(),
                VminVolts = reader.ReadInt32(),
                VmaxVolts = reader.ReadInt32(),
                VStepVolts = reader.ReadInt32(),
                IminMa = reader.ReadSingle(),
                ImaxMa = reader.ReadSingle(),
                IStepMa = reader.ReadSingle()
            };
        }
    }
}

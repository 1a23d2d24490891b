/*
 * Keeps one test as XML. LoadAsync reads the whole file into memory asynchronously, deserializes a
 * new object from that copy and copies its properties onto this one. SaveAsync serializes into
 * memory first and then writes the bytes out asynchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace EvsaRio.SDK.Data
{
    /// <summary>
    /// A test as a .daedalos file: the tube, the settings and the readings, written as XML.
    /// </summary>
    public class DaedalosFile
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(DaedalosFile));

        public DateTime? Timestamp { get; set; }
        public string Title { get; set; }
        public string TubeName { get; set; }
        public int TubeIndex { get; set; }
        public TubeData TubeData { get; set; }
        public TestSettings TestSettings { get; set; }
        public Measurements Measurements { get; set; }

        public async Task LoadAsync(string path)
        {
            var buffer = new MemoryStream();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true))
                await stream.CopyToAsync(buffer);
            buffer.Position = 0;
            // Deserialization builds a separate object, so every property must also be copied
            // below. A malformed file throws here, before any property of this object changes.
            var file = (DaedalosFile)Serializer.Deserialize(buffer);
            Timestamp = file.Timestamp;
            Title = file.Title;
            TubeName = file.TubeName;
            TubeIndex = file.TubeIndex;
            TubeData = file.TubeData;
            TestSettings = file.TestSettings;
            Measurements = file.Measurements;
        }

        public async Task SaveAsync(string path)
        {
            var buffer = new MemoryStream();
            // The file is opened only after serialization succeeds, and FileMode.Create truncates
            // it on opening, so a failure here leaves an existing file untouched.
            Serializer.Serialize(buffer, this);
            buffer.Position = 0;
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                await buffer.CopyToAsync(stream);
        }
    }
}

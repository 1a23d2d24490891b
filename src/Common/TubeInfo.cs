using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;

namespace EvsaRio.WPF.Common
{
    /// <summary>
    /// A tube of the tester's library, with its index there.
    /// </summary>
    public class TubeInfo
    {
        public TubeInfo(string tubeName, TubeData tubeData, int tubeIndex)
        {
            TubeName = tubeName;
            TubeData = tubeData;
            TubeIndex = tubeIndex;
        }

        public string TubeName { get; }
        public TubeData TubeData { get; }
        public int TubeIndex { get; }
    }

    /// <summary>
    /// A choice of the part of the tube to test.
    /// </summary>
    public class PartInfo
    {
        public PartInfo(string name, PartToTest partToTest)
        {
            Name = name;
            PartToTest = partToTest;
        }

        public string Name { get; }
        public PartToTest PartToTest { get; }
    }
}

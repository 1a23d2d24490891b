namespace EvsaRio.SDK.Commands
{
    /// <summary>
    /// The command code of a frame. A response carries the code of its request; the tester sends
    /// the Test* codes by itself while a test runs. AbortTest also answers an abort request.
    /// </summary>
    public enum Command : byte
    {
        GetStatus = 0x01,
        GetLibraryInfo = 0x02,
        GetLibraryData = 0x03,
        SetSettings = 0x04,
        StartTest = 0x05,
        AbortTest = 0x06,
        TestMessage = 0x10,
        TestMeasurement = 0x11,
        TestError = 0x12,
        TestDone = 0x13
    }
}

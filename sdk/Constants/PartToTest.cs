namespace EvsaRio.SDK.Constants
{
    /// <summary>
    /// The section of the tube that a test sweeps. A single-section tube is tested as FirstHalf.
    /// </summary>
    public enum PartToTest : byte
    {
        None = 0,
        FirstHalf = 1,
        SecondHalf = 2
    }
}

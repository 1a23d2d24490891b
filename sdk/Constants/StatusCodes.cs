namespace EvsaRio.SDK.Constants
{
    /// <summary>
    /// The tester's state, as it reports it in a status response.
    /// </summary>
    public enum StatusCodes : byte
    {
        Normal = 0x00,
        TestInProgress = 0x01
    }
}

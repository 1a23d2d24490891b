namespace EvsaRio.SDK.Data
{
    /// <summary>
    /// A tube library entry. -1 stands for a value the library does not know; IsDual and
    /// HeaterConnectedToCathode are 1 for yes and 0 for no.
    /// </summary>
    public class TubeData
    {
        public int SocketNr { get; set; }
        public int IsDual { get; set; }
        public int HeaterConnectedToCathode { get; set; }
        public int HeatingSeconds { get; set; }
        public int FilamentMilliVolts { get; set; }
        public float FilamentMinCur { get; set; }
        public float FilamentTypCur { get; set; }
        public float FilamentMaxCur { get; set; }
        public float MaxCathodeMa { get; set; }
        public int MaxPlateVolts { get; set; }
        public int MaxPwrMW { get; set; }
    }
}

namespace EvsaRio.SDK.Data
{
    /// <summary>
    /// The sweep that a test runs: plate voltages in V and cathode currents in mA.
    /// </summary>
    public class TestSettings
    {
        public int TubeIdx { get; set; }
        public Constants.PartToTest PartToTest { get; set; }
        public int VminVolts { get; set; }
        public int VmaxVolts { get; set; }
        public int VStepVolts { get; set; }
        public float IminMa { get; set; }
        public float ImaxMa { get; set; }
        public float IStepMa { get; set; }
    }
}

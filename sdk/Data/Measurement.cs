using System.Globalization;

namespace EvsaRio.SDK.Data
{
    /// <summary>
    /// One reading of a sweep: the set point (plate voltage and cathode current) and the Gm
    /// measured there.
    /// </summary>
    public class Measurement
    {
        public int? Number { get; set; }
        public int? Voltage { get; set; }
        public float? Current { get; set; }
        public float? Gm { get; set; }

        public string VoltageUnit => "V";
        public string CurrentUnit => "mA";
        public string GmUnit => "mA/V";

        public Measurement Clone()
        {
            return (Measurement)MemberwiseClone();
        }

        /// <summary>
        /// Example: "007: 150 V, 2.00 mA, Gm 1.62 mA/V".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:000}: {1} {2}, {3:0.00} {4}, Gm {5:0.00} {6}",
                Number, Voltage, VoltageUnit, Current, CurrentUnit, Gm, GmUnit);
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace EvsaRio.SDK.Data
{
    /// <summary>
    /// The readings of one test, in the order the tester sent them.
    /// </summary>
    public class Measurements : List<Measurement>
    {
        /// <summary>
        /// A copy of the list and of each reading, so later changes to this list do not reach it.
        /// </summary>
        public Measurements Clone()
        {
            var clone = new Measurements();
            clone.AddRange(this.Select(m => m.Clone()));
            return clone;
        }
    }
}

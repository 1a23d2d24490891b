/*
 * Generates stepped number sequences, and exposes a list of measurements as one property per
 * element to code that reads properties through ICustomTypeDescriptor. The collection stores
 * Measurement objects in the CollectionBase list. GetProperties builds a fresh
 * MeasurementsCollectionPropertyDescriptor for each index. Each descriptor looks up its
 * measurement by that index every time it is read, so its text follows the current list contents.
 * A descriptor's value and its description are the same formatted voltage, current and Gm string,
 * and its name is the index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using EvsaRio.SDK.Data;

namespace EvsaRio.WPF.Helpers
{
    public static class CalculateRange
    {
        /// <summary>
        /// Yields min, min+step and so on while the value is not above max, then adds max if the
        /// sequence did not land on it. Example (0,10,3): 0, 3, 6, 9, then i is 12, not 13, so 10
        /// follows. (0,9,3) ends at 9, because i reaches 12, which equals max+step. Step must be
        /// positive; with zero or a negative step the loop never passes max.
        /// </summary>
        public static IEnumerable<int> Range(int min, int max, int step)
        {
            int i = min;
            while (i <= max)
            {
                yield return i;
                i += step;
            }
            if (i != max + step)
                yield return max;
        }

        /// <summary>
        /// Same as the int version. Each value is worked out from its count, so rounding does not
        /// add up over the range, and a last value within a thousandth of a step of max counts as
        /// max. Example: (0,2.5,0.1) ends 2.4, 2.5.
        /// </summary>
        public static IEnumerable<float> Range(float min, float max, float step)
        {
            float i = min;
            var n = 0;
            while (i <= max)
            {
                yield return i;
                i = min + ++n * step;
            }
            // For (0,1,0.3) the loop stops with i near 1.2. That is about 0.1 short of max+step
            // (1.3), far more than a thousandth of 0.3, so 1 is added.
            if (max + step - i > step / 1000)
                yield return max;
        }
    }

    /// <summary>
    /// Most descriptor members return the default metadata from TypeDescriptor. Passing true skips
    /// this custom descriptor, so those calls do not come back into this class.
    /// </summary>
    public class MeasurementsCollection : CollectionBase, ICustomTypeDescriptor
    {
        public void Add(Measurement measurement)
        {
            List.Add(measurement);
        }

        public void Remove(Measurement measurement)
        {
            List.Remove(measurement);
        }

        public Measurement this[int index] => (Measurement)List[index];

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// The collection itself is the component that every descriptor reads from.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, and the same per-index set is returned.
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            var props = new PropertyDescriptorCollection(null);
            for (int i = 0; i < List.Count; i++)
            {
                // Descriptors are named by position: "#0", "#1" and so on.
                props.Add(new MeasurementsCollectionPropertyDescriptor(this, i));
            }
            return props;
        }

        public override string ToString()
        {
            // One item gives "1 Item", three give "3 Items", and an empty collection gives an
            // empty string.
            if (List.Count > 0)
                return $"{List.Count} Item{(List.Count > 1 ? "s" : String.Empty)}";
            return String.Empty;
        }
    }

    public class MeasurementsCollectionPropertyDescriptor : PropertyDescriptor
    {
        private readonly MeasurementsCollection _measurements;
        private readonly int _index;

        /// <summary>
        /// The name is the index with a leading "#", and no attributes are passed.
        /// </summary>
        public MeasurementsCollectionPropertyDescriptor(MeasurementsCollection measurements, int index) : base("#" + index, null)
        {
            _measurements = measurements;
            _index = index;
        }

        public override AttributeCollection Attributes => new AttributeCollection(null);

        public override bool CanResetValue(object component)
        {
            return true;
        }

        public override Type ComponentType => _measurements.GetType();

        public override string DisplayName
        {
            get
            {
                var measurement = _measurements[_index];
                // A Number of 7 shows as "Measurement 007"; without a number the text ends in a
                // trailing space.
                return $"Measurement {(measurement.Number.HasValue ? measurement.Number.Value.ToString("000") : string.Empty)}";
            }
        }

        public override string Description
        {
            get
            {
                // Current and Gm use the "N" format with this info: two decimals, a dot separator
                // and the default comma group separator. So 1234.5 becomes "1,234.50". Voltage
                // uses its plain ToString under the current culture.
                var info = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberDecimalDigits = 2 };
                var measurement = _measurements[_index];
                return $"Voltage: {(measurement.Voltage.HasValue ? measurement.Voltage.Value.ToString() : string.Empty)} {measurement.VoltageUnit}, Current: {(measurement.Current.HasValue ? measurement.Current.Value.ToString("N", info) : string.Empty)} {measurement.CurrentUnit}, Gm: {(measurement.Gm.HasValue ? measurement.Gm.Value.ToString("N", info) : string.Empty)} {measurement.GmUnit}";
            }
        }

        public override object GetValue(object component)
        {
            // Returns the same text as Description. The component argument is not used, because
            // the measurement is found by index.
            var info = new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ".", NumberDecimalDigits = 2 };
            var measurement = _measurements[_index];
            return $"Voltage: {(measurement.Voltage.HasValue ? measurement.Voltage.Value.ToString() : string.Empty)} {measurement.VoltageUnit}, Current: {(measurement.Current.HasValue ? measurement.Current.Value.ToString("N", info) : string.Empty)} {measurement.CurrentUnit}, Gm: {(measurement.Gm.HasValue ? measurement.Gm.Value.ToString("N", info) : string.Empty)} {measurement.GmUnit}";
        }

        public override bool IsReadOnly => false;

        public override string Name => "#" + _index;

        /// <summary>
        /// Runtime type of the measurement currently at this index.
        /// </summary>
        public override Type PropertyType => _measurements[_index].GetType();

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return true;
        }

        public override void SetValue(object component, object value)
        {
        }
    }
}

/*
 * Tests the SDK's data types without any device. The first test saves a fully filled DaedalosFile
 * to disk and loads it into a fresh instance, field by field. The second checks that a cloned
 * measurement list is independent of the original. The third pins down the step lists
 * CalculateRange.Range produces. The fourth checks how a MeasurementsCollection names itself and
 * describes its rows to a property grid.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.WPF.Helpers;
using Xunit;

namespace EvsaRio.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Uses a negative value (HeaterConnectedToCathode), fractional floats (FilamentTypCur,
        /// ImaxMa) and a null Gm. A lost sign, a truncated fraction or a null turned into a number
        /// would therefore all show up after the round trip.
        /// </summary>
        private static DaedalosFile NewFile() => new DaedalosFile
        {
            Timestamp = new DateTime(2026, 12, 14, 18, 30, 5),
            Title = "Amp V1",
            TubeName = "ECC83",
            TubeIndex = 0,
            TubeData = new TubeData { SocketNr = 1, IsDual = 1, HeaterConnectedToCathode = -1, HeatingSeconds = 20, FilamentMilliVolts = 12600, FilamentMinCur = 140, FilamentTypCur = 150.5f, FilamentMaxCur = 160, MaxCathodeMa = 8, MaxPlateVolts = 300, MaxPwrMW = 1000 },
            TestSettings = new TestSettings { TubeIdx = 0, PartToTest = PartToTest.SecondHalf, VminVolts = 100, VmaxVolts = 300, VStepVolts = 100, IminMa = 1, ImaxMa = 2.5f, IStepMa = 1 },
            Measurements = new Measurements
            {
                new Measurement { Number = 1, Voltage = 100, Current = 1, Gm = 1.25f },
                new Measurement { Number = 2, Voltage = 100, Current = 2, Gm = null }
            }
        };

        [Fact]
        public async Task SavedFileLoadsBackFieldByField()
        {
            // A GUID file name in the temp folder keeps concurrent runs from writing to the same
            // file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".daedalos");
            var saved = NewFile();
            await saved.SaveAsync(path);
            // Loading into a new, empty DaedalosFile means every compared value must have come
            // from the file rather than from leftover state.
            var loaded = new DaedalosFile();
            await loaded.LoadAsync(path);
            File.Delete(path);

            Assert.Equal(saved.Timestamp, loaded.Timestamp);
            Assert.Equal(saved.Title, loaded.Title);
            Assert.Equal(saved.TubeName, loaded.TubeName);
            Assert.Equal(saved.TubeIndex, loaded.TubeIndex);
            // Reflection compares every public property, so a property later added to TubeData or
            // TestSettings is checked without changing this test.
            foreach (var property in typeof(TubeData).GetProperties())
                Assert.Equal(property.GetValue(saved.TubeData), property.GetValue(loaded.TubeData));
            foreach (var property in typeof(TestSettings).GetProperties())
                Assert.Equal(property.GetValue(saved.TestSettings), property.GetValue(loaded.TestSettings));
            Assert.Equal(saved.Measurements.Select(m => (m.Number, m.Voltage, m.Current, m.Gm)),
                         loaded.Measurements.Select(m => (m.Number, m.Voltage, m.Current, m.Gm)));
            // The tuple comparison already covers this, but the explicit check makes it plain that
            // a missing Gm must come back as null.
            Assert.Null(loaded.Measurements[1].Gm);
        }

        [Fact]
        public void CloneStaysAsItWasWhenTheOriginalChanges()
        {
            // The clone is taken first. Changing an item (Gm = 9), adding and clearing must all
            // leave it untouched, so Clone must copy the items themselves as well as the list.
            var original = NewFile().Measurements;
            var clone = original.Clone();
            original[0].Gm = 9;
            original.Add(new Measurement { Number = 3 });
            original.Clear();

            Assert.Equal(2, clone.Count);
            Assert.Equal(1.25f, clone[0].Gm);
        }

        [Fact]
        public void RangeEndsOnMaximumWhetherTheStepsLandOnItOrFallShort()
        {
            // 0..10 in steps of 3 reaches 9, falls short, and gets 10 appended. 0..9 lands on 9
            // exactly, so it is not added twice.
            Assert.Equal(new[] { 0, 3, 6, 9, 10 }, CalculateRange.Range(0, 10, 3));
            Assert.Equal(new[] { 0, 3, 6, 9 }, CalculateRange.Range(0, 9, 3));
            // The float cases follow the same rule: 1, 2, then 2.5 appended; 0.5, 1, 1.5 landing
            // exactly on the maximum.
            Assert.Equal(new[] { 1f, 2f, 2.5f }, CalculateRange.Range(1f, 2.5f, 1f));
            Assert.Equal(new[] { 0.5f, 1f, 1.5f }, CalculateRange.Range(0.5f, 1.5f, 0.5f));
        }

        [Fact]
        public void ReadingRowsAreNamedByIndexAndShowNumberAndValues()
        {
            var rows = new MeasurementsCollection();
            // An empty collection gives an empty string. One item is "1 Item" and more are "n
            // Items".
            Assert.Equal(string.Empty, rows.ToString());
            rows.Add(new Measurement { Number = 7, Voltage = 150, Current = 2f, Gm = 1.6f });
            Assert.Equal("1 Item", rows.ToString());
            rows.Add(new Measurement { Voltage = 200 });
            Assert.Equal("2 Items", rows.ToString());

            var properties = TypeDescriptor.GetProperties(rows);
            // Rows are named "#" plus their index. The display name pads Number to three digits (7
            // gives "007") and is left blank when Number is null.
            Assert.Equal(new[] { "#0", "#1" }, properties.Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal("Measurement 007", properties[0].DisplayName);
            Assert.Equal("Measurement ", properties[1].DisplayName);
            // The value is a text summary with current and Gm at two decimals. Null values leave
            // their slots empty while the units stay.
            Assert.Equal("Voltage: 150 V, Current: 2.00 mA, Gm: 1.60 mA/V", properties[0].GetValue(rows));
            Assert.Equal("Voltage: 200 V, Current:  mA, Gm:  mA/V", properties[1].GetValue(rows));
        }
    }
}

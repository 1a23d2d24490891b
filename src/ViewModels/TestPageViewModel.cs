/*
 * Presents one loaded DaedalosFile as read-only text properties for a property grid, and offers
 * two commands that export its measurements to an Excel sheet and its Gm heatmap to a PNG image.
 * The constructor stores the window, page and file, sets up a fixed number format, creates both
 * commands and builds the heatmap once. Most getters treat -1 in the file's tube data or test
 * settings as "not set" and show an empty string. The commands read File.Measurements and
 * PlotModel each time they run. Any failure in the save dialog or the file write is reported
 * through a MahApps message dialog on Window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ClosedXML.Excel;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.SDK.Packets;
using EvsaRio.WPF.Helpers;
using EvsaRio.WPF.Pages;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace EvsaRio.WPF.ViewModels
{
    /// <summary>
    /// Each CategoryOrder sets where a category sits in the property grid, so Test Information
    /// comes first and Test Measurements last, whatever order the properties are declared in.
    /// </summary>
    [CategoryOrder("Test Information", 1)]
    [CategoryOrder("Tube Information", 2)]
    [CategoryOrder("Test Settings", 3)]
    [CategoryOrder("Test Measurements", 4)]
    public class TestPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A fresh NumberFormatInfo is not tied to the user's culture. With "N" formatting, 12.5
        /// becomes "12.50" and 1234.5 becomes "1,234.50" on any machine.
        /// </summary>
        private readonly NumberFormatInfo _numberFormatInfo;
        public MainWindow Window { get; internal set; }
        public TestPage Page { get; set; }
        public DaedalosFile File { get; set; }
        /// <summary>
        /// Stays null when the file has no measurement list, because BuildPlot returns before
        /// assigning it.
        /// </summary>
        public PlotModel PlotModel { get; internal set; }

        public TestPageViewModel(MainWindow window, TestPage page, DaedalosFile file)
        {
            Window = window;
            Page = page;
            File = file;

            // This must be set before BuildPlot runs, because the current-axis labels use it.
            // Being readonly, it can only be assigned here.
            _numberFormatInfo = new NumberFormatInfo {NumberDecimalSeparator = ".", NumberDecimalDigits = 2};

            // Neither command captures PlotModel or the measurements when it is created; both read
            // them when executed. This means BuildPlot can safely run after CreateCommands.
            CreateCommands();
            BuildPlot();
        }

        #region Test Information

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Information")]
        [PropertyOrder(1)]
        [DisplayName("Test Title")]
        [Description("The title of the test")]
        public string Title => File.Title;

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Information")]
        [PropertyOrder(2)]
        [DisplayName("Test Timestamp")]
        [Description("The test created date and time")]
        public string Timestamp =>
            File.Timestamp != null
                ? File.Timestamp.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) + @" " +
                  File.Timestamp.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern)
                : string.Empty;

        #endregion

        #region Tube Information

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(1)]
        [DisplayName("Tube Name")]
        [Description("The name of the tube used for the test")]
        public string TubeName => File.TubeName;

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(2)]
        [DisplayName("Socket Number")]
        [Description("The number of the socket used for the test")]
        public string SocketNumber => File.TubeData.SocketNr != -1 ? File.TubeData.SocketNr.ToString() : string.Empty;

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(3)]
        [DisplayName("Is Dual")]
        [Description("The tube is dual or not")]
        public string IsDual
        {
            get
            {
                // IsDual is handled as three states: -1 shows nothing, 1 shows "Yes", and any
                // other value, including 0, shows "No".
                if (File.TubeData.IsDual != -1)
                    return File.TubeData.IsDual == 1 ? "Yes" : "No";
                return string.Empty;
            }
        }

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(4)]
        [DisplayName("Heater Connected To Cathode")]
        [Description("Is the heater connected to cathode or not")]
        public string HeaterConnectedToCathode
        {
            get
            {
                // Uses the same three-state mapping as IsDual: -1 is blank, 1 is "Yes" and
                // anything else is "No".
                if (File.TubeData.HeaterConnectedToCathode != -1)
                    return File.TubeData.HeaterConnectedToCathode == 1 ? "Yes" : "No";
                return string.Empty;
            }
        }

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(5)]
        [DisplayName("Heating Seconds")]
        [Description("The heating seconds of the tube")]
        public string HeatingSeconds =>
            $@"{File.TubeData.HeatingSeconds} second{(File.TubeData.HeatingSeconds > 1 ? "s" : "")}";

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(6)]
        [DisplayName("Filament MilliVolts Voltage")]
        [Description("The filament voltage in milliVolts")]
        public string FilamentMilliVolts =>
            (File.TubeData.FilamentMilliVolts != -1 ? File.TubeData.FilamentMilliVolts + @" mV" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(7)]
        [DisplayName("Filament Minimum Current")]
        [Description("The minimum filament current")]
        public string FilamentMinCur =>
            (File.TubeData.FilamentMinCur != -1 ? File.TubeData.FilamentMinCur + @" " : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(8)]
        [DisplayName("Filament Typical Current")]
        [Description("The typical filament current")]
        public string FilamentTypCur =>
            (File.TubeData.FilamentTypCur != -1 ? File.TubeData.FilamentTypCur + @" " : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(9)]
        [DisplayName("Filament Maximum Current")]
        [Description("The maximum filament current")]
        public string FilamentMaxCur =>
            (File.TubeData.FilamentMaxCur != -1 ? File.TubeData.FilamentMaxCur + @" " : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(10)]
        [DisplayName("Maximum Cathode Current")]
        [Description("The maximum cathode current")]
        public string MaxCathodeMa =>
            (File.TubeData.MaxCathodeMa != -1 ? File.TubeData.MaxCathodeMa.ToString("N", _numberFormatInfo) + @" mA" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(11)]
        [DisplayName("Maximum Plate Voltage")]
        [Description("The maximum plate voltage")]
        public string MaxPlateVolts =>
            (File.TubeData.MaxPlateVolts != -1 ? File.TubeData.MaxPlateVolts + @" V" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Tube Information")]
        [PropertyOrder(12)]
        [DisplayName("Maximum Power")]
        [Description("The maximum power in milliwatt")]
        public string MaxPwrMW =>
            (File.TubeData.MaxPwrMW != -1 ? File.TubeData.MaxPwrMW + @" mW" : string.Empty);

        #endregion

        #region Test Settings

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(1)]
        [DisplayName("Minimum Current")]
        [Description("The minimum current value in milliamperes")]
        public string MinimumCurrent =>
            (File.TestSettings.IminMa != -1 ? File.TestSettings.IminMa.ToString("N", _numberFormatInfo) + @" mA" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(2)]
        [DisplayName("Maximum Current")]
        [Description("The maximum current value in milliamperes")]
        public string MaximumCurrent =>
            (File.TestSettings.ImaxMa != -1 ? File.TestSettings.ImaxMa.ToString("N", _numberFormatInfo) + @" mA" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(3)]
        [DisplayName("Current Step")]
        [Description("The current step value in milliamperes")]
        public string StepCurrent =>
            (File.TestSettings.IStepMa != -1 ? File.TestSettings.IStepMa.ToString("N", _numberFormatInfo) + @" mA" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(4)]
        [DisplayName("Minimum Voltage")]
        [Description("The minimum voltage value in volts")]
        public string MinimumVoltage =>
            (File.TestSettings.VminVolts != -1 ? File.TestSettings.VminVolts + @" V" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(5)]
        [DisplayName("Maximum Voltage")]
        [Description("The maximum voltage value in volts")]
        public string MaximumVoltage =>
            (File.TestSettings.VmaxVolts != -1 ? File.TestSettings.VmaxVolts + @" V" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(6)]
        [DisplayName("Voltage Step")]
        [Description("The voltage step value in volts")]
        public string StepVoltage =>
            (File.TestSettings.VStepVolts != -1 ? File.TestSettings.VStepVolts + @" V" : string.Empty);

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Settings")]
        [PropertyOrder(7)]
        [DisplayName("Tube Part")]
        [Description("The tested tube part")]
        public string TubePart
        {
            get
            {
                // Blank when no part was chosen or the tube is known to be single (IsDual == 0).
                // An unknown IsDual (-1) still shows a half. FirstHalf maps to "First Half", and
                // any other non-None value maps to "Second Half".
                if (File.TestSettings.PartToTest == PartToTest.None || File.TubeData.IsDual == 0)
                    return string.Empty;
                return File.TestSettings.PartToTest == PartToTest.FirstHalf ? "First Half" : "Second Half";
            }
        }

        #endregion

        #region Test Measurements

        [ReadOnly(true)]
        [Browsable(true)]
        [Category("Test Measurements")]
        [PropertyOrder(1)]
        [DisplayName("Measurements")]
        [Description("The measurements collected from the test")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public MeasurementsCollection Measurements
        {
            get
            {
                // A new collection is built on every read and the file's items are copied into it.
                // Adding to or removing from what the grid receives does not change
                // File.Measurements. A null list gives an empty collection.
                var measurementsCollection = new MeasurementsCollection();

                if (File.Measurements != null)
                    foreach (var measurement in File.Measurements)
                        measurementsCollection.Add(measurement);

                return measurementsCollection;
            }
        }

        public CommandBase SaveMeasurementsCommand { get; set; }
        public CommandBase SavePlotCommand { get; set; }

        #endregion

        #region Notify Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed, so a
        /// setter can call OnPropertyChanged() with no arguments.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Commands

        private void CreateCommands()
        {
            // The command does nothing when there are no measurements, so no dialog opens and no
            // empty workbook is written.
            SaveMeasurementsCommand = new CommandBase(async (s, e) =>
            {
                if (File.Measurements == null || File.Measurements.Count == 0)
                    return;

                var saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".xlsx",
                    Filter = @"Excel File (*.xlsx)|*.xlsx",
                    RestoreDirectory = true,
                    Title = @"Save Measurements To Excel File"
                };

                // Only ShowDialog sits inside this try. A null or false result means the user
                // cancelled, and the command returns quietly. An exception shows the error dialog
                // instead.
                try
                {
                    var result = saveFileDialog.ShowDialog();
                    if (!result.HasValue || !result.Value)
                        return;
                }
                catch
                {
                    await
                        DialogManager.ShowMessageAsync(Window, @"Unexpected Error Occurred...",
                            @"An error occurred trying to save a file",
                            MessageDialogStyle.Affirmative);
                    return;
                }

                // A blank name from the dialog skips the export without any message.
                if (!string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                {
                    // The workbook is disposed when the block ends, whether or not SaveAs
                    // succeeded.
                    using (var workbook = new XLWorkbook())
                    {
                        var wsMeasurements = workbook.Worksheets.Add("TestMeasurements");

                        // Row 1 holds the four bold headers, which is why data rows start at 2.
                        wsMeasurements.Cell("A1").Value = "Number";
                        wsMeasurements.Cell("A1").Style.Font.Bold = true;

                        wsMeasurements.Cell("B1").Value = "Voltage";
                        wsMeasurements.Cell("B1").Style.Font.Bold = true;

                        wsMeasurements.Cell("C1").Value = "Current";
                        wsMeasurements.Cell("C1").Style.Font.Bold = true;

                        wsMeasurements.Cell("D1").Value = "Gm";
                        wsMeasurements.Cell("D1").Style.Font.Bold = true;

                        var row = 2;

                        // Each measurement becomes one row in list order, with columns A to D set
                        // to Number, Voltage, Current and Gm. For example, the third measurement
                        // lands on row 4.
                        foreach (var measurement in File.Measurements)
                        {
                            wsMeasurements.Cell($"A{row}").Value = measurement.Number;
                            wsMeasurements.Cell($"B{row}").Value = measurement.Voltage;
                            wsMeasurements.Cell($"C{row}").Value = measurement.Current;
                            wsMeasurements.Cell($"D{row}").Value = measurement.Gm;

                            row++;
                        }

                        // Only the write to disk is guarded. A failure here, such as a file locked
                        // by another program, shows the same error dialog, and the workbook is
                        // still disposed afterwards.
                        try
                        {
                            workbook.SaveAs(saveFileDialog.FileName);
                        }
                        catch
                        {
                            await
                                DialogManager.ShowMessageAsync(Window, @"Unexpected Error Occurred...",
                                    @"An error occurred trying to save a file",
                                    MessageDialogStyle.Affirmative);
                        }
                    }
                }
            });
            // Follows the same flow as the Excel export: skip when there is no data, ask for a
            // path, return on cancel or blank name, and report errors in a dialog.
            SavePlotCommand = new CommandBase(async (s, e) =>
            {
                if (File.Measurements == null || File.Measurements.Count == 0)
                    return;

                var saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".png",
                    Filter = @"PNG File (*.png)|*.png",
                    RestoreDirectory = true,
                    Title = @"Save Plot To PNG File"
                };

                try
                {
                    var result = saveFileDialog.ShowDialog();
                    if (!result.HasValue || !result.Value)
                        return;
                }
                catch
                {
                    await
                        DialogManager.ShowMessageAsync(Window, @"Unexpected Error Occurred...",
                            @"An error occurred trying to save a file",
                            MessageDialogStyle.Affirmative);
                    return;
                }

                if (!string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                {
                    try
                    {
                        // The PNG is always 600 by 400 pixels on a dark grey background, so the
                        // white text and borders set in BuildPlot stay readable in the file. It
                        // renders the PlotModel built in the constructor, not the current
                        // measurements.
                        new PngExporter
                        {
                            Width = 600,
                            Height = 400,
                            Background = OxyColor.FromRgb(37, 37, 37)
                        }.ExportToFile(PlotModel, saveFileDialog.FileName);
                    }
                    catch
                    {
                        await
                            DialogManager.ShowMessageAsync(Window, @"Unexpected Error Occurred...",
                                @"An error occurred trying to save a file",
                                MessageDialogStyle.Affirmative);
                    }
                }
            });
        }

        #endregion

        #region Mehtods

        private void BuildPlot()
        {
            // Without a measurement list there is no plot, and PlotModel keeps its null value.
            if (File.Measurements == null)
                return;

            var plotModel = new PlotModel {Title = "Gm Heatmap (mA/V)"};

            // Each distinct voltage becomes one column of the heatmap, in the order it first
            // appears in the list. The groups also drive the fill loop below.
            var voltageMeasurements = File.Measurements.GroupBy(p => p.Voltage).ToList();
            var voltageCount = voltageMeasurements.Count;
            // Voltage labels use the current culture's default formatting. A null voltage forms
            // its own group with an empty label.
            IEnumerable<string> voltages =
                voltageMeasurements.Select(v => v.Key != null ? v.Key.Value.ToString() : string.Empty);

            // Distinct currents, in order of first appearance, become the rows. Their labels use
            // the fixed two-decimal format, such as "1.50".
            var currentMeasurements = File.Measurements.GroupBy(p => p.Current).ToList();
            var currentCount = currentMeasurements.Count;
            IEnumerable<string> currents =
                currentMeasurements.Select(c =>
                    c.Key != null ? c.Key.Value.ToString("N", _numberFormatInfo) : string.Empty);

            var voltageAxis = new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                Key = "VoltageAxis",
                Title = "Voltage (V)",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineColor = OxyColor.FromAColor(200, OxyColors.White),
                TicklineColor = OxyColor.FromAColor(200, OxyColors.White),
                ItemsSource = voltages
            };

            plotModel.Axes.Add(voltageAxis);

            var currentAxis = new CategoryAxis
            {
                Position = AxisPosition.Left,
                Key = "CurrentAxis",
                Title = "Current (mA)",
                IsZoomEnabled = false,
                IsPanEnabled = false,
                AxislineColor = OxyColor.FromAColor(200, OxyColors.White),
                TicklineColor = OxyColor.FromAColor(200, OxyColors.White),
                ItemsSource = currents
            };

            plotModel.Axes.Add(currentAxis);

            // With the Hot64 palette, the colour range is taken from the data values, since no
            // minimum or maximum is set.
            var colorAxis = new LinearColorAxis
            {
                Palette = OxyPalettes.Hot64,
                IsZoomEnabled = false,
                IsPanEnabled = false
            };

            plotModel.Axes.Add(colorAxis);

            // Sized as distinct voltages by distinct currents. For example, (100 V, 1 mA), (100 V,
            // 2 mA), (150 V, 1 mA), (150 V, 2 mA) give a 2 by 2 grid. Cells that no measurement
            // fills keep the default 0.
            var heatMapData = new double[voltageCount, currentCount];

            var voltageIndex = 0;

            foreach (var voltageMeasurement in voltageMeasurements)
            {
                var currentIndex = 0;

                // A measurement's row index is its position inside its voltage group, not a lookup
                // of its current on the axis. Cells match the current labels when each voltage
                // group lists its currents in the same order as their first appearance overall.
                foreach (var currentMeasurement in voltageMeasurement)
                {
                    // A missing Gm is stored as -1. That value is included in the automatic colour
                    // range, so it pulls the bottom of the scale down to -1.
                    heatMapData[voltageIndex, currentIndex] = currentMeasurement.Gm != null
                        ? currentMeasurement.Gm.Value
                        : -1f;
                    currentIndex++;
                }

                voltageIndex++;
            }

            // X and Y run from 0 to count minus 1, so each cell is centred on one category index
            // of its axis. In the tracker text, 1 and 3 are the axis titles, 2 and 4 the voltage
            // and current, and 6 the Gm value, shown to two decimals.
            var heatMapSeries = new HeatMapSeries
            {
                X0 = 0,
                X1 = voltageCount - 1,
                Y0 = 0,
                Y1 = currentCount - 1,
                XAxisKey = "VoltageAxis",
                YAxisKey = "CurrentAxis",
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = heatMapData,
                TrackerFormatString = "{1}: {2}\n{3}: {4:0.00}\nGm (mA/V): {6:0.00}"
            };

            plotModel.Series.Add(heatMapSeries);

            // White text and borders are chosen to suit the dark background used by the PNG
            // export.
            plotModel.TextColor = OxyColors.White;
            plotModel.PlotAreaBorderColor = OxyColors.White;

            // The model is assigned only once it is complete. No PropertyChanged is raised, which
            // relies on this method being called only from the constructor.
            PlotModel = plotModel;
        }

        #endregion
    }
}

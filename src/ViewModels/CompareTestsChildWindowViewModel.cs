namespace EvsaRio.WPF.ViewModels
{
    using ClosedXML.Excel;
    using Extended.Wpf.Toolkit.PropertyGrid.Collection;
    using MahApps.Metro.Controls.Dialogs;
    using Microsoft.Win32;
    using OxyPlot;
    using OxyPlot.Annotations;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    public class CompareTestsChildWindowViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// The main window view model
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;

        /// <summary>
        /// The number format information
        /// </summary>
        private readonly NumberFormatInfo _numberFormatInfo;

        /// <summary>
        /// The matching percent text
        /// </summary>
        private string _matchingPercentText;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the child window.
        /// </summary>
        /// <value>
        /// The child window.
        /// </value>
        public ChildWindows.CompareTestsChildWindow ChildWindow { get; internal set; }

        /// <summary>
        /// Gets or sets the files.
        /// </summary>
        /// <value>
        /// The files.
        /// </value>
        public IList<SDK.Data.DaedalosFile> Files { get; internal set; }

        /// <summary>
        /// Gets or sets the plot model.
        /// </summary>
        /// <value>
        /// The plot model.
        /// </value>
        public PlotModel PlotModel { get; internal set; }

        /// <summary>
        /// Gets or sets the binding complete tests object.
        /// </summary>
        /// <value>
        /// The binding complete tests object.
        /// </value>
        public TestsComplexObject BindingTestsComplexObject { get; set; }
        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CompareTestsChildWindowViewModel"/> class.
        /// </summary>
        /// <param name="childWindow">The child window.</param>
        /// <param name="mainWindowViewModel">The main window view model.</param>
        /// <param name="files">The files.</param>
        public CompareTestsChildWindowViewModel(ChildWindows.CompareTestsChildWindow childWindow, MainWindowViewModel mainWindowViewModel, IList<SDK.Data.DaedalosFile> files)
        {
            this.ChildWindow = childWindow;
            this._mainWindowViewModel = mainWindowViewModel;
            this.Files = files;

            this.BindingTestsComplexObject = new TestsComplexObject(files);

            // The fixed "." separator with two decimals keeps numbers shown the same way whatever
            // the user's culture is.
            _numberFormatInfo =
                            new NumberFormatInfo()
                            {
                                NumberDecimalSeparator = ".",
                                NumberDecimalDigits = 2
                            };

            // Starts empty so the binding has a value even when CalculateMatchingPercent returns
            // early.
            this.MatchingPercentText = string.Empty;

            this.CreateCommands();
            // BuildPlot and CalculateMatchingPercent read Files, so Files has to be set before
            // they run.
            this.BuildPlot();
            this.CalculateMatchingPercent();
        }
        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the matching percent text.
        /// </summary>
        /// <value>
        /// The matching percent text.
        /// </value>
        public string MatchingPercentText
        {
            get { return _matchingPercentText; }
            set
            {
                _matchingPercentText = value;
                this.OnPropertyChanged("MatchingPercentText");
            }
        }
        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Creates the commands.
        /// </summary>
        private void CreateCommands()
        {
            this.SaveMeasurementsCommand = new Helpers.CommandBase(async (object s, ICommand e) =>
            {
                // With no files there is nothing to export, so no dialog is shown.
                if (Files == null || Files.Count == 0)
                {
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = ".xlsx",
                    Filter = "Excel File (*.xlsx)|*.xlsx",
                    RestoreDirectory = true,
                    Title = "Save Measurements To Excel File",
                };
                bool? result;
                try
                {
                    // If the dialog itself throws, the user gets a message box instead of an
                    // unhandled error from the async command.
                    result = saveFileDialog.ShowDialog();
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this._mainWindowViewModel.Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                    return;
                }

                if (result.HasValue && result.Value && !string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                {
                    using (XLWorkbook xlWorkbook = new XLWorkbook())
                    {
                        int i = 1;
                        foreach (SDK.Data.DaedalosFile file in Files)
                        {
                            string worksheetTitle;
                            if (file.Measurements != null)
                            {
                                // A sheet name holds at most 31 characters and none of :\/?*[],
                                // and the count below may add up to four more.
                                worksheetTitle = new string(file.Title.Where(c => ":\\/?*[]".IndexOf(c) < 0).Take(27).ToArray());
                                // Sheet names are compared without regard to case; a repeated
                                // title gets the running count added so Add does not fail on a
                                // duplicate name.
                                if (xlWorkbook.Worksheets.FirstOrDefault(w => w.Name.ToUpper() == worksheetTitle.ToUpper()) != null)
                                {
                                    worksheetTitle += string.Format(" ({0})", i);
                                }
                                IXLWorksheet worksheet = xlWorkbook.Worksheets.Add(worksheetTitle);

                                worksheet.Cell("A1").Value = "Number";
                                    worksheet.Cell("A1").Style.Font.Bold = true;
                                worksheet.Cell("B1").Value = "Voltage";
                                    worksheet.Cell("B1").Style.Font.Bold = true;
                                worksheet.Cell("C1").Value = "Current";
                                    worksheet.Cell("C1").Style.Font.Bold = true;
                                worksheet.Cell("D1").Value = "Gm";
                                    worksheet.Cell("D1").Style.Font.Bold = true;

                                // Row 1 holds the headers, so data starts on row 2.
                                int index = 2;
                                foreach (SDK.Data.Measurement measurement in file.Measurements)
                                {
                                    worksheet.Cell(string.Format("A{0}", index)).Value = measurement.Number;
                                    worksheet.Cell(string.Format("B{0}", index)).Value = measurement.Voltage;
                                    worksheet.Cell(string.Format("C{0}", index)).Value = measurement.Current;
                                    worksheet.Cell(string.Format("D{0}", index)).Value = measurement.Gm;

                                    index++;
                                }

                                // The count rises only for files that got a sheet, so a file
                                // without measurements does not use up a number.
                                i++;
                            }
                        }

                        // The file is written only once, after every sheet is filled.
                        try
                        {
                            xlWorkbook.SaveAs(saveFileDialog.FileName);
                        }
                        catch
                        {
                            await DialogManager.ShowMessageAsync(this._mainWindowViewModel.Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                        }
                    }
                }
            });

            this.SavePlotCommand = new Helpers.CommandBase(async (object s, ICommand e) =>
            {
                // Without a plot, which BuildPlot leaves null when the first run has no
                // measurements, there is nothing to export.
                if (Files == null || Files.Count == 0 || this.PlotModel == null)
                {
                    return;
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    DefaultExt = ".png",
                    Filter = "PNG File (*.png)|*.png",
                    RestoreDirectory = true,
                    Title = "Save Heatmap To PNG File",
                };
                bool? result;
                try
                {
                    result = saveFileDialog.ShowDialog();
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this._mainWindowViewModel.Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                    return;
                }

                // A cancelled dialog returns false and nothing is exported.
                if (!result.HasValue || !result.Value)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(saveFileDialog.FileName))
                {
                    return;
                }

                var pngExporter =
                        new OxyPlot.Wpf.PngExporter
                        {
                            Width = 600,
                            Height = 400,
                            Background = OxyColor.FromRgb(37, 37, 37)
                        };

                try
                {
                    OxyPlot.Wpf.ExporterExtensions.ExportToFile(pngExporter, this.PlotModel, saveFileDialog.FileName);
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(this._mainWindowViewModel.Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                }
            });
        }
        
        /// <summary>
        /// Builds the plot.
        /// </summary>
        private void BuildPlot()
        {
            // Without files the plot stays null and no chart is drawn.
            if (Files == null || Files.Count == 0)
            {
                return;
            }

            SDK.Data.DaedalosFile firstFile = Files.FirstOrDefault();
            // Without measurements in the first run PlotModel stays null; the axis handler also
            // needs that run for its markers.
            if (firstFile == null || firstFile.Measurements == null || firstFile.Measurements.Count == 0)
            {
                return;
            }

            PlotModel model =
                    new PlotModel()
                    {
                        Title = "Gm Plot (mA/V)"
                    };

            LinearAxis measurementsAxis =
                    new LinearAxis()
                    {
                        Position = AxisPosition.Bottom,
                        Key = "MeasurementsAxis",
                        Title = "Measurements",
                        IsZoomEnabled = false,
                        IsPanEnabled = false,

                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dot,
                        MajorGridlineColor = OxyColor.FromAColor(100, OxyColors.White),
                        MinorGridlineColor = OxyColor.FromAColor(100, OxyColors.White),

                        AxislineColor = OxyColor.FromAColor(200, OxyColors.White),
                        TicklineColor = OxyColor.FromAColor(200, OxyColors.White)
                    };
            // Voltage and current text for the markers always comes from the first run, even when
            // several runs are plotted.
            measurementsAxis.TransformChanged +=
                    delegate (object sender, EventArgs args)
                    {
                        LinearAxis axis = sender as LinearAxis;

                        // Markers are rebuilt on every axis transform change so they keep
                        // following the current major ticks instead of piling up.
                        model.Annotations.Clear();
                        if (axis.ActualMinimum == double.NaN ||
                                    axis.ActualMaximum == double.NaN ||
                                    axis.ActualMaximum <= 0 ||
                                    axis.ActualMajorStep == double.NaN ||
                                    axis.ActualMajorStep <= 0)
                        {
                            return;
                        }

                        for (double x = 0;
                                x < axis.ActualMaximum;
                                x += axis.ActualMajorStep)
                        {
                            // Markers are placed only where the first run has a measurement;
                            // stopping here keeps the index inside that list.
                            if (x > firstFile.Measurements.Count - 1)
                            {
                                break;
                            }

                            // Axis ticks may be fractional, so the tick position is truncated to a
                            // measurement index; the marker goes on that index, not on the exact
                            // tick.
                            int index = (int)x;

                            SDK.Data.Measurement measurement = firstFile.Measurements[index];
                            if (measurement == null)
                            {
                                continue;
                            }

                            model.Annotations.Add(
                                    new LineAnnotation()
                                    {
                                        Type = LineAnnotationType.Vertical,
                                        TextHorizontalAlignment = HorizontalAlignment.Right,
                                        TextVerticalAlignment = VerticalAlignment.Top,
                                        TextColor = OxyColors.White,
                                        Color = OxyColors.Green,
                                        X = index,
                                        Text = string.Format
                                                    (
                                                        "Voltage: {0} {1}, Current: {2} {3}",
                                                        measurement.Voltage.HasValue ? measurement.Voltage.Value.ToString() : string.Empty,
                                                        measurement.VoltageUnit,
                                                        measurement.Current.HasValue ? measurement.Current.Value.ToString("N", _numberFormatInfo) : string.Empty,
                                                        measurement.CurrentUnit
                                                    ),
                                    });
                        }

                        // Passing false redraws without refreshing series data, since only
                        // annotations changed here.
                        model.InvalidatePlot(false);
                    };
            model.Axes.Add(measurementsAxis);

            LinearAxis gmAxis =
                    new LinearAxis()
                    {
                        Position = AxisPosition.Left,
                        Key = "GmAxis",
                        Title = "Gm (mA/V)",
                        IsZoomEnabled = false,
                        IsPanEnabled = false,

                        MajorGridlineStyle = LineStyle.Solid,
                        MinorGridlineStyle = LineStyle.Dot,
                        MajorGridlineColor = OxyColor.FromAColor(100, OxyColors.White),
                        MinorGridlineColor = OxyColor.FromAColor(100, OxyColors.White),

                        AxislineColor = OxyColor.FromAColor(200, OxyColors.White),
                        TicklineColor = OxyColor.FromAColor(200, OxyColors.White)
                    };
            model.Axes.Add(gmAxis);



            int colorIndex = 0;
            foreach (SDK.Data.DaedalosFile file in Files)
            {
                if (file.Measurements != null)
                {
                    LineSeries testGmSeries =
                            new LineSeries()
                            {
                                StrokeThickness = 2,
                                MarkerSize = 3,
                                MarkerType = MarkerType.Circle,
                                Title = string.Format("#{0} {1}", colorIndex, file.Title),
                                TrackerFormatString = "{0}\n{1}: {2:0}\nGm (mA/V): {4:0.00}"
                            };

                    int index = 0;
                    foreach (SDK.Data.Measurement measurement in file.Measurements)
                    {
                        if (measurement.Gm.HasValue)
                        {
                            // The x value is the measurement's position in the list, not its
                            // Number, so a missing Gm leaves a gap while later points stay at
                            // their positions.
                            testGmSeries.Points.Add(new DataPoint(index, measurement.Gm.Value));
                        }

                        index++;
                    }

                    model.Series.Add(testGmSeries);

                    colorIndex++;
                }
            }

            model.TextColor = OxyColors.White;
            model.PlotAreaBorderColor = OxyColors.White;
            model.LegendPosition = LegendPosition.BottomRight;

            this.PlotModel = model;
        }
        #endregion Private Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets the save measurements command.
        /// </summary>
        /// <value>
        /// The save measurements command.
        /// </value>
        public Helpers.CommandBase SaveMeasurementsCommand { get; set; }

        /// <summary>
        /// Gets or sets the save plot command.
        /// </summary>
        /// <value>
        /// The save plot command.
        /// </value>
        public Helpers.CommandBase SavePlotCommand { get; set; }
        #endregion Public Properties

        /// <summary>
        /// Calculates the matching percent.
        /// </summary>
        private void CalculateMatchingPercent()
        {
            if (Files == null || Files.Count == 0)
            {
                return;
            }

            SDK.Data.DaedalosFile firstFile = this.Files.FirstOrDefault();
            if (firstFile == null || firstFile.Measurements == null || firstFile.Measurements.Count == 0)
            {
                // An empty first run leaves the text empty, and it also keeps Average from being
                // called on an empty list, which would throw.
                return;
            }

            // Each file becomes its sequence of Gm values, with a missing Gm read as 0, so every
            // run contributes one value per measurement position to the comparison. A file with no
            // measurement list gives an empty sequence.
            List<IEnumerable<float>> gmSequences = this.Files.Select(f => f.Measurements?.Select(m => m.Gm ?? 0) ?? Enumerable.Empty<float>()).ToList();
            List<float> measurementErrorList = new List<float>();
            // The loop runs over the first file's measurement count, so that file sets how many
            // positions are compared.
            for (int i = 0; i < firstFile.Measurements.Count; i++)
            {
                // Transposing turns per-file sequences into per-position groups; group i holds the
                // values of all runs at position i. A run with fewer measurements is left out of
                // the positions it lacks.
                List<float> measurementList = MoreLinq.MoreEnumerable.Transpose(gmSequences).ElementAt(i).ToList();

                measurementErrorList.Add(CalculateMeanSquareOfDifferences(measurementList));
            }

            // The per-position errors are averaged into one figure; values are normalized to 0..1
            // first, so for positive Gm values the figure stays in that range.
            float mean = measurementErrorList.Average();
            // Turns the mean error into a percentage where 0 error gives 100. Example: a mean
            // error of 0.0125 gives 100 * (1 - 0.0125) = 98.75, shown as "Matching: 98.75%".
            float matchingPercent = 100 * (1 - mean);

            this.MatchingPercentText = string.Format("Matching: {0}%", matchingPercent.ToString("N", _numberFormatInfo));
        }

        /// <summary>
        /// Calculates the mean square of differences.
        /// </summary>
        /// <param name="numbers">The numbers.</param>
        public static float CalculateMeanSquareOfDifferences(IList<float> numbers)
        {
            // With fewer than two values there is no pair to compare, and with every value at 0
            // (the largest is 0) all runs agree, so the error counts as 0 and that position adds
            // nothing to the mismatch.
            if (numbers.Count < 2 || numbers.Max() == 0)
            {
                return 0;
            }

            // Each value is divided by the largest one so runs are compared by shape instead of
            // absolute size. Example: 4, 5, 5 become 0.8, 1, 1.
            List<float> normalizedNumbers =
                            numbers
                            .Select(x => x / numbers.Max())
                            .ToList();

            // Only neighbouring values are paired (run 1 with 2, 2 with 3, and so on), not every
            // pair of runs, so the result depends on the order of Files.
            List<Tuple<float, float>> pairs = new List<Tuple<float, float>>();
            for (int i = 0; i < normalizedNumbers.Count - 1; i++)
            {
                pairs.Add(new Tuple<float, float>(normalizedNumbers[i], normalizedNumbers[i + 1]));
            }

            // Example: 0.8, 1, 1 give squared differences 0.04 and 0, so the average is 0.02.
            return pairs.Select(pair => (float)Math.Pow(pair.Item1 - pair.Item2, 2)).Average();
        }
        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged

        /// <summary>
        /// Defines the <see cref="TestsComplexObject" />
        /// </summary>
        public class TestsComplexObject
        {
            #region Public Properties

            /// <summary>
            /// Gets or sets the tests.
            /// </summary>
            /// <value>
            /// The tests.
            /// </value>
            [Editor(typeof(Controls.EmptyEditor), typeof(Controls.EmptyEditor)), ReadOnly(true)]
            [ExpandableObject]
            public ExpandableObservableCollection<TestComplexSubObject> Tests { get; set; }
            #endregion Public Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="TestsComplexObject"/> class.
            /// </summary>
            /// <param name="files">The files.</param>
            public TestsComplexObject(IList<SDK.Data.DaedalosFile> files) : base()
            {
                this.Tests = new ExpandableObservableCollection<TestComplexSubObject>();

                foreach (SDK.Data.DaedalosFile file in files)
                {
                    Tests.Add(new TestComplexSubObject(file));
                }
            }
            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Returns a <see cref="string" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // An empty string keeps the property grid from showing a type name on the
                // collapsed root row.
                return string.Empty;
            }
            #endregion Public Methods
        }

        /// <summary>
        /// Defines the <see cref="TestComplexSubObject" />
        /// </summary>
        [ExpandableObject]
        [ReadOnly(true)]
        public class TestComplexSubObject
        {
            #region Private Fields

            /// <summary>
            /// The file
            /// </summary>
            private readonly SDK.Data.DaedalosFile _file;

            /// <summary>
            /// The number format information
            /// </summary>
            private readonly NumberFormatInfo _numberFormatInfo;
            #endregion Private Fields

            #region Public Properties

            /// <summary>
            /// Gets the Timestamp
            /// Gets the timestamp.
            /// </summary>
            [Browsable(true)]
            [Description("The test created date and time")]
            [DisplayName("Test Timestamp")]
            [PropertyOrder(1)]
            [ReadOnly(true)]
            public string Timestamp =>
                        this._file.Timestamp.HasValue ?
                                this._file.Timestamp.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + this._file.Timestamp.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern) :
                                string.Empty;

            /// <summary>
            /// Gets the TubeName
            /// Gets the name of the tube.
            /// </summary>
            [Browsable(true)]
            [Description("The name of the tube used for the test")]
            [DisplayName("Tube Name")]
            [PropertyOrder(2)]
            [ReadOnly(true)]
            public string TubeName => this._file.TubeName;

            /// <summary>
            /// Gets the SocketNumber
            /// Gets the socket number.
            /// </summary>
            [Browsable(true)]
            [Description("The number of the socket used for the test")]
            [DisplayName("Socket Number")]
            [PropertyOrder(3)]
            [ReadOnly(true)]
            public string SocketNumber => this._file.TubeData.SocketNr == -1 ? string.Empty : this._file.TubeData.SocketNr.ToString();

            /// <summary>
            /// Gets the IsDual
            /// Gets the is dual.
            /// </summary>
            [Browsable(true)]
            [Description("The tube is dual or not")]
            [DisplayName("Is Dual")]
            [PropertyOrder(4)]
            [ReadOnly(true)]
            public string IsDual =>
                    this._file.TubeData.IsDual != -1 ? this._file.TubeData.IsDual == 1 ? "Yes" : "No" : string.Empty;

            /// <summary>
            /// Gets the HeaterConnectedToCathode
            /// Gets a value indicating whether [heater connected to cathode].
            /// </summary>
            [Browsable(true)]
            [Description("Is the heater connected to cathode or not")]
            [DisplayName("Heater Connected To Cathode")]
            [PropertyOrder(5)]
            [ReadOnly(true)]
            public string HeaterConnectedToCathode =>
                    this._file.TubeData.HeaterConnectedToCathode != -1 ? this._file.TubeData.HeaterConnectedToCathode == 1 ? "Yes" : "No" : string.Empty;

            /// <summary>
            /// Gets the HeatingSeconds
            /// Gets the heating seconds.
            /// </summary>
            [Browsable(true)]
            [Description("The heating seconds of the tube")]
            [DisplayName("Heating Seconds")]
            [PropertyOrder(6)]
            [ReadOnly(true)]
            public string HeatingSeconds => string.Format("{0} second{1}", _file.TubeData.HeatingSeconds, _file.TubeData.HeatingSeconds > 1 ? "s" : "");

            /// <summary>
            /// Gets the FilamentMilliVolts
            /// Gets the filament voltage in milli volts.
            /// </summary>
            [Browsable(true)]
            [Description("The filament voltage in milliVolts")]
            [DisplayName("Filament MilliVolts Voltage")]
            [PropertyOrder(7)]
            [ReadOnly(true)]
            public string FilamentMilliVolts => this._file.TubeData.FilamentMilliVolts == -1f ? string.Empty : this._file.TubeData.FilamentMilliVolts + " mV";

            /// <summary>
            /// Gets the FilamentMinCur
            /// Gets the filament minimum current.
            /// </summary>
            [Browsable(true)]
            [Description("The minimum filament current")]
            [DisplayName("Filament Minimum Current")]
            [PropertyOrder(8)]
            [ReadOnly(true)]
            public string FilamentMinCur => this._file.TubeData.FilamentMinCur == -1f ? string.Empty : _file.TubeData.FilamentMinCur + " ";

            /// <summary>
            /// Gets the FilamentTypCur
            /// Gets the filament typical current.
            /// </summary>
            [Browsable(true)]
            [Description("The typical filament current")]
            [DisplayName("Filament Typical Current")]
            [PropertyOrder(9)]
            [ReadOnly(true)]
            public string FilamentTypCur => this._file.TubeData.FilamentTypCur == -1f ? string.Empty : _file.TubeData.FilamentTypCur + " ";

            /// <summary>
            /// Gets the FilamentMaxCur
            /// Gets the filament maximum current.
            /// </summary>
            [Browsable(true)]
            [Description("The maximum filament current")]
            [DisplayName("Filament Maximum Current")]
            [PropertyOrder(10)]
            [ReadOnly(true)]
            public string FilamentMaxCur => this._file.TubeData.FilamentMaxCur == -1f ? string.Empty : _file.TubeData.FilamentMaxCur + " ";

            /// <summary>
            /// Gets the MaxCathodeMa
            /// Gets the maximum cathode current in milli amps.
            /// </summary>
            [Browsable(true)]
            [Description("The maximum cathode current")]
            [DisplayName("Maximum Cathode Current")]
            [PropertyOrder(11)]
            [ReadOnly(true)]
            public string MaxCathodeMa => this._file.TubeData.MaxCathodeMa == -1f ? string.Empty : _file.TubeData.MaxCathodeMa.ToString("N", _numberFormatInfo) + " mA";

            /// <summary>
            /// Gets the MaxPlateVolts
            /// Gets the maximum plate voltage.
            /// </summary>
            [Browsable(true)]
            [Description("The maximum plate voltage")]
            [DisplayName("Maximum Plate Voltage")]
            [PropertyOrder(12)]
            [ReadOnly(true)]
            public string MaxPlateVolts => this._file.TubeData.MaxPlateVolts == -1f ? string.Empty : this._file.TubeData.MaxPlateVolts + " V";

            /// <summary>
            /// Gets the MaxPwrMW
            /// Gets the maximum power in milli watts.
            /// </summary>
            /// <value>
            /// The maximum power in milli watts.
            /// </value>
            [Browsable(true)]
            [Description("The maximum power in milliwatt")]
            [DisplayName("Maximum Power")]
            [PropertyOrder(13)]
            [ReadOnly(true)]
            public string MaxPwrMW => this._file.TubeData.MaxPwrMW == -1f ? string.Empty : this._file.TubeData.MaxPwrMW + " mW";

            /// <summary>
            /// Gets the MinimumCurrent
            /// Gets the minimum current in mA.
            /// </summary>
            [Browsable(true)]
            [Description("The minimum current value in milliamperes")]
            [DisplayName("Minimum Current")]
            [PropertyOrder(14)]
            [ReadOnly(true)]
            public string MinimumCurrent => this._file.TestSettings.IminMa == -1f ? string.Empty : this._file.TestSettings.IminMa.ToString("N", _numberFormatInfo) + " mA";

            /// <summary>
            /// Gets the MaximumCurrent
            /// Gets the maximum current in mA.
            /// </summary>
            [Browsable(true)]
            [Description("The maximum current value in milliamperes")]
            [DisplayName("Maximum Current")]
            [PropertyOrder(15)]
            [ReadOnly(true)]
            public string MaximumCurrent => this._file.TestSettings.ImaxMa == -1f ? string.Empty : this._file.TestSettings.ImaxMa.ToString("N", _numberFormatInfo) + " mA";

            /// <summary>
            /// Gets the CurrentStep
            /// Gets the current step in mA.
            /// </summary>
            [Browsable(true)]
            [Description("The current step value in milliamperes")]
            [DisplayName("Current Step")]
            [PropertyOrder(16)]
            [ReadOnly(true)]
            public string StepCurrent => this._file.TestSettings.IStepMa == -1f ? string.Empty : this._file.TestSettings.IStepMa.ToString("N", _numberFormatInfo) + " mA";

            /// <summary>
            /// Gets the MinimumVoltage
            /// Gets the minimum voltage.
            /// </summary>
            [Browsable(true)]
            [Description("The minimum voltage value in volts")]
            [DisplayName("Minimum Voltage")]
            [PropertyOrder(17)]
            [ReadOnly(true)]
            public string MinimumVoltage => this._file.TestSettings.VminVolts == -1 ? string.Empty : this._file.TestSettings.VminVolts + " V";

            /// <summary>
            /// Gets the MaximumVoltage
            /// Gets the maximum voltage.
            /// </summary>
            [Browsable(true)]
            [Description("The maximum voltage value in volts")]
            [DisplayName("Maximum Voltage")]
            [PropertyOrder(18)]
            [ReadOnly(true)]
            public string MaximumVoltage => this._file.TestSettings.VmaxVolts == -1 ? string.Empty : this._file.TestSettings.VmaxVolts + " V";

            /// <summary>
            /// Gets the VoltageStep
            /// Gets the voltage step.
            /// </summary>
            [Browsable(true)]
            [Description("The voltage step value in volts")]
            [DisplayName("Voltage Step")]
            [PropertyOrder(19)]
            [ReadOnly(true)]
            public string StepVoltage => this._file.TestSettings.VStepVolts == -1 ? string.Empty : this._file.TestSettings.VStepVolts + " V";

            /// <summary>
            /// Gets the PartToTest
            /// Gets the tube part that was tested.
            /// </summary>
            [Browsable(true)]
            [Description("The tested tube part")]
            [DisplayName("Tube Part")]
            [PropertyOrder(20)]
            [ReadOnly(true)]
            public string TubePart => this._file.TestSettings.PartToTest == SDK.Constants.PartToTest.None || this._file.TubeData.IsDual == 0 ? string.Empty : this._file.TestSettings.PartToTest == SDK.Constants.PartToTest.FirstHalf ? "First Half" : "Second Half";

            /// <summary>
            /// Gets the measurements.
            /// </summary>
            /// <value>
            /// The measurements.
            /// </value>
            [Browsable(true)]
            [Description("The measurements collected from the test")]
            [DisplayName("Measurements")]
            [PropertyOrder(21)]
            [TypeConverter(typeof(ExpandableObjectConverter))]
            [ReadOnly(true)]
            public Helpers.MeasurementsCollection Measurements
            {
                // Every read builds a new collection from the file, so changes to the returned
                // collection do not reach the file.
                get
                {
                    Helpers.MeasurementsCollection measurements = new Helpers.MeasurementsCollection();
                    if (this._file.Measurements != null)
                    {
                        foreach (SDK.Data.Measurement measurement in this._file.Measurements)
                        {
                            measurements.Add(measurement);
                        }
                    }

                    return measurements;
                }
            }
            #endregion Public Properties

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="TestComplexSubObject"/> class.
            /// </summary>
            /// <param name="file">The file.</param>
            public TestComplexSubObject(SDK.Data.DaedalosFile file) : base()
            {
                _file = file;

                _numberFormatInfo =
                            new NumberFormatInfo()
                            {
                                NumberDecimalSeparator = ".",
                                NumberDecimalDigits = 2
                            };
            }
            #endregion Constructors

            #region Public Methods

            /// <summary>
            /// Returns a <see cref="string" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="string" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                // The file title becomes the row label for this test in the property grid.
                return this._file.Title;
            }
            #endregion Public Methods
        }
    }
}

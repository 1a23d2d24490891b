/*
 * Backs the window that lists the open tests and lets the user pick which ones to compare. The
 * constructor adds one checked item for each open test page, built from that page's file, then
 * sets the selection text and enabled state. OnSelectedTestsCheckChanged must be called again
 * whenever a check changes, since TestSelectionItem raises no change events. CompareTestsCommand
 * checks the chosen files against the comparison rules. If every check passes, it closes this
 * window and opens the comparison window on the same main window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.WPF.ChildWindows;
using EvsaRio.WPF.Helpers;

namespace EvsaRio.WPF.ViewModels
{
    public class TestSelectionChildWindowViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the open tabs, and the window used for messages and child windows.
        /// </summary>
        private readonly MainWindowViewModel _mainWindowViewModel;
        private string _testSelectionText;
        private bool _compareTestsEnabled;

        public TestSelectionChildWindow ChildWindow { get; internal set; }
        public ObservableCollection<TestSelectionItem> TestSelectionItems { get; internal set; }
        public CommandBase CompareTestsCommand { get; set; }

        public string TestSelectionText
        {
            get => _testSelectionText;
            set { _testSelectionText = value; OnPropertyChanged(nameof(TestSelectionText)); }
        }

        public bool CompareTestsEnabled
        {
            get => _compareTestsEnabled;
            set { _compareTestsEnabled = value; OnPropertyChanged(nameof(CompareTestsEnabled)); }
        }

        /// <summary>
        /// CreateCommands must run before OnSelectedTestsCheckChanged. That method calls
        /// InvalidateCanExecute on the command and would throw if the command were still null.
        /// </summary>
        public TestSelectionChildWindowViewModel(TestSelectionChildWindow childWindow, MainWindowViewModel mainWindowViewModel)
        {
            ChildWindow = childWindow;
            _mainWindowViewModel = mainWindowViewModel;
            TestSelectionItems = new ObservableCollection<TestSelectionItem>();
            CompareTestsEnabled = false;
            CreateCommands();
            InitializeTestList();
            OnSelectedTestsCheckChanged();
        }

        private void InitializeTestList()
        {
            foreach (var tab in _mainWindowViewModel.TabContents)
            {
                // This is a direct cast, so tab content of any other type throws; only null
                // content is skipped.
                var page = (Pages.TestPage) tab.Content;
                if (page != null)
                {
                    var model = page.Model;
                    if (model != null)
                    {
                        var measurementCount = 0;
                        if (model.File.Measurements != null)
                            measurementCount = model.File.Measurements.Count;

                        var title1 = $"{model.File.Title} - {model.File.TubeName}";
                        // IsDual is compared with 1. For a dual tube the tested half is added, for
                        // example "Title - Tube (First Half)".
                        if (model.File.TubeData.IsDual == 1)
                        {
                            if (model.File.TestSettings.PartToTest == PartToTest.FirstHalf)
                                title1 = $"{title1} (First Half)";
                            if (model.File.TestSettings.PartToTest == PartToTest.SecondHalf)
                                title1 = $"{title1} (Second Half)";
                        }
                        // The timestamp is shown with the current culture's short date and short
                        // time patterns, followed by the measurement count, such as "1
                        // measurement" or "3 measurements". Without a timestamp the line starts
                        // with ", ".
                        var title2 = $"{(model.File.Timestamp.HasValue ? model.File.Timestamp.Value.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern) + " " + model.File.Timestamp.Value.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern) : string.Empty)}, {measurementCount} measurement{(measurementCount == 1 ? string.Empty : "s")}";
                        var title3 = $"Voltage - Min: {model.File.TestSettings.VminVolts} V, Max: {model.File.TestSettings.VmaxVolts} V, Step: {model.File.TestSettings.VStepVolts} V";
                        var title4 = $"Current - Min: {model.File.TestSettings.IminMa} mA, Max: {model.File.TestSettings.ImaxMa} mA, Step: {model.File.TestSettings.IStepMa} mA";
                        // Every test starts checked, so all open tests are selected at first.
                        TestSelectionItems.Add(new TestSelectionItem
                        {
                            TitleLineOne = title1,
                            TitleLineTwo = title2,
                            TitleLineThree = title3,
                            TitleLineFour = title4,
                            IsChecked = true,
                            File = model.File
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Counts the checked items. With none, the text is cleared and the command is disabled;
        /// otherwise, for example, 2 checks give "2 tests selected". The command's can-execute
        /// returns CompareTestsEnabled, and it is invalidated after each change.
        /// </summary>
        public void OnSelectedTestsCheckChanged()
        {
            var count = TestSelectionItems.Count(c => c.IsChecked);
            if (count == 0)
            {
                TestSelectionText = string.Empty;
                CompareTestsEnabled = false;
                CompareTestsCommand.InvalidateCanExecute();
                return;
            }
            TestSelectionText = $"{count} test{(count == 1 ? string.Empty : "s")} selected";
            CompareTestsEnabled = true;
            CompareTestsCommand.InvalidateCanExecute();
        }
        private void CreateCommands()
        {
            // The checks run in order and stop at the first failure, each showing a message. They
            // require at most 8 and at least 2 checked tests, one tube, equal voltage and current
            // settings, and then equal measurement counts.
            CompareTestsCommand = new CommandBase(async (s, e) =>
            {
                var selected = TestSelectionItems.Where(c => c.IsChecked).ToList();
                if (selected.Count > 8)
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Too Many Tests to Compare", "The maximum number of compared tests is 8.");
                    return;
                }
                if (selected.Count < 2)
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Too Few Tests to Compare", "The minimum number of compared tests is 2.");
                    return;
                }
                // Two or more distinct TubeIndex values mean the selection mixes tubes.
                if (selected.Select(x => x.File.TubeIndex).Distinct().Count() >= 2)
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Different Tubes to Compare", "Please make sure that the tests selected to compare are using the same tube.");
                    return;
                }
                TestSelectionItem firstTest = selected.FirstOrDefault();
                if (firstTest == null)
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Data Error", "A data error occurred. Please try again.");
                    return;
                }
                // Each test's six voltage and current bounds and steps must exactly equal those of
                // the first selected test.
                if (!selected.All(x => x.File.TestSettings.VminVolts == firstTest.File.TestSettings.VminVolts &&
                                       x.File.TestSettings.VmaxVolts == firstTest.File.TestSettings.VmaxVolts &&
                                       x.File.TestSettings.VStepVolts == firstTest.File.TestSettings.VStepVolts &&
                                       x.File.TestSettings.IminMa == firstTest.File.TestSettings.IminMa &&
                                       x.File.TestSettings.ImaxMa == firstTest.File.TestSettings.ImaxMa &&
                                       x.File.TestSettings.IStepMa == firstTest.File.TestSettings.IStepMa))
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Different Test Settings to Compare", "Please make sure that the tests selected to compare are using the same test settings in regards to voltage and current minimum, maximum and step values.");
                    return;
                }
                // A file with no measurement list counts as 0 measurements, as in the list above.
                if (!selected.All(x => (x.File.Measurements?.Count ?? 0) == (firstTest.File.Measurements?.Count ?? 0)))
                {
                    await _mainWindowViewModel.Window.ShowMessageAsync("Different Test Measurements to Compare", "Please make sure that the tests selected to compare are having the same measurement count.");
                    return;
                }
                // This window is closed first. The comparison then opens as a modal child window
                // over the main window's content, receiving the checked files in list order.
                ChildWindow.Close();
                await ChildWindowManager.ShowChildWindowAsync(_mainWindowViewModel.Window, new CompareTestsChildWindow(_mainWindowViewModel, selected.Select(f => f.File).ToList()){IsModal = true}, ChildWindowManager.OverlayFillBehavior.WindowContent);
            }, (s,e) => CompareTestsEnabled, null);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when a caller passes none; the setters here pass
        /// nameof explicitly.
        /// </summary>
        public virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One row of the list: four display lines, the check state read by the command and the count,
    /// and the file handed to the comparison.
    /// </summary>
    public class TestSelectionItem
    {
        public string TitleLineOne { get; set; }
        public string TitleLineTwo { get; set; }
        public string TitleLineThree { get; set; }
        public string TitleLineFour { get; set; }
        public bool IsChecked { get; set; }
        public DaedalosFile File { get; set; }
    }
}

/*
 * Drives the main window of a tube-testing application. It finds and connects to a serial device,
 * loads the device's tube library for a new test, runs a test and collects its readings, and
 * manages document tabs that can be opened, saved, closed and compared. Commands built in
 * CreateCommands send the requests for each action. Handlers that the constructor attaches to the
 * single Device instance receive test messages, readings, aborts, errors and completion, and each
 * handler hands its work to the UI dispatcher. A run is tracked through shared fields: InTest, the
 * progress dialog _controller, the collected _measurements, and the chosen _tubeInfo and
 * _testSettings. StartTestCommand sets these fields up and the handlers tear them down, turning a
 * finished or cancelled run into an unsaved tab through OnTestCompleted.
 */
using Dragablz;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.SimpleChildWindow;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EvsaRio.SDK.Commands;
using EvsaRio.SDK.Constants;
using EvsaRio.SDK.Data;
using EvsaRio.SDK.Device;
using EvsaRio.SDK.EventArguments;
using EvsaRio.SDK.Extensions;
using EvsaRio.SDK.Packets;
using EvsaRio.WPF.ChildWindows;
using EvsaRio.WPF.Common;
using EvsaRio.WPF.Helpers;
using EvsaRio.WPF.Pages;

namespace EvsaRio.WPF.ViewModels
{
    /// <summary>
    /// View model for MainWindow that implements INotifyPropertyChanged by hand. Every property the
    /// view observes raises PropertyChanged from its setter, and collection and tab updates raise
    /// it explicitly with a literal property name.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        #region Member Variables

        //
        // Measurement Count
        //
        private string _measurementCountText;

        //
        // WPF Content.
        //
        private TabContent _currentTabContent;

        //
        // Window Title.
        //
        private string _newTestTitle;

        //
        // Test Parameters.
        //
        private bool _newTest;
        /// <summary>
        /// Becomes true when StartTestCommand begins a run and returns to false when a failure path
        /// or a device handler ends it. Every device handler checks this flag first, and
        /// StartTestCommand's can-execute predicate is its negation.
        /// </summary>
        private bool _inTest;
        private int _selectedTubeIndex;
        private int _selectedPartIndex;
        /// <summary>
        /// Each test parameter has four backing fields: a lower bound, an upper bound, an increment
        /// and a current value. OnNewTestTubeSelected fills all four, but only the current values
        /// feed TestSettings and the measurement count.
        /// </summary>
        private int _minimumVoltageMinimum;
        private int _minimumVoltageMaximum;
        private int _minimumVoltageStep;
        private int _minimumVoltageValue;
        private int _stepVoltageMinimum;
        private int _stepVoltageMaximum;
        private int _stepVoltageStep;
        private int _stepVoltageValue;
        private int _maximumVoltageMinimum;
        private int _maximumVoltageMaximum;
        private int _maximumVoltageStep;
        private int _maximumVoltageValue;
        /// <summary>
        /// The current fields mirror the voltage fields but are float, so they can hold fractional
        /// increments such as 0.5 and 0.1.
        /// </summary>
        private float _minimumCurrentMinimum;
        private float _minimumCurrentMaximum;
        private float _minimumCurrentStep;
        private float _minimumCurrentValue;
        private float _stepCurrentMinimum;
        private float _stepCurrentMaximum;
        private float _stepCurrentStep;
        private float _stepCurrentValue;
        private float _maximumCurrentMinimum;
        private float _maximumCurrentMaximum;
        private float _maximumCurrentStep;
        private float _maximumCurrentValue;
        
        //
        // Test info.
        //
        private ProgressDialogController _controller;
        /// <summary>
        /// The tube chosen when the run started. OnTestCompleted reads its name, data and index, so
        /// it must remain set until that call returns, and every normal end of a run clears it
        /// afterwards.
        /// </summary>
        private TubeInfo _tubeInfo;
        /// <summary>
        /// Built by StartTestCommand from the current parameter values and sent to the device
        /// before the start request. It is not cleared at the end of a run, and OnTestCompleted
        /// copies it into the resulting file.
        /// </summary>
        private TestSettings _testSettings;
        /// <summary>
        /// Stays null until the start request has been sent, so the measurement handler drops any
        /// reading processed before then. The done and cancel paths pass it to OnTestCompleted
        /// before clearing it, while the abort and error paths discard it.
        /// </summary>
        private Measurements _measurements;

        #endregion

        #region Constructor
        /// <summary>
        /// Builds the collections and commands, then creates the one device object whose events
        /// drive a running test. ConnectDeviceCommand later calls Start on this same instance
        /// instead of replacing it, so the subscriptions made here stay attached for the life of
        /// the view model.
        /// </summary>
        public MainWindowViewModel(MainWindow window)
        {
            NewTest = false;
            Window = window;
            TabContents = new ObservableCollection<TabContent>();
            Tubes = new ObservableCollection<TubeInfo>();
            Parts = new ObservableCollection<PartInfo>();
            CreateCommands();

            Device = new DaedalosDevice();
            // Status text sent by the device is shown only while a run has an open progress
            // dialog. Messages that arrive at any other time are dropped without effect.
            Device.OnTestMessageReceived += (o, args) =>
            {
                //
                // Already in UI thread?
                //
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    //
                    // A test is in progress.
                    //
                    if (InTest && _controller != null)
                    {
                        //
                        // Update status.
                        //
                        _controller.SetMessage(args.Message);
                    }
                }));
            };

            // Each reading is appended to _measurements and reported in the dialog. Enabling
            // cancel on every reading makes the Cancel button usable from the first reading on,
            // since StartTestCommand disables it once the start request succeeds. After the test
            // has started, IsCanceled is read only here, so a cancel click takes effect when the
            // next reading is processed.
            Device.OnTestMeasurementReceived += (o, args) =>
            {
                //
                // Already in UI thread?
                //
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                {
                    //
                    // A test is in progress.
                    //
                    if (InTest && _controller != null && _measurements != null)
                    {
                        //
                        // Allow cancellation.
                        //
                        _controller.SetCancelable(true);

                        //
                        // Update status.
                        //
                        _measurements.Add(args.Measurement);
                        // The dialog shows only the latest reading's text; earlier readings are
                        // kept in _measurements and are not displayed.
                        _controller.SetMessage("Measurement " + args.Measurement.ToString());

                        //
                        // Cancelled by user.
                        //
                        if (_controller.IsCanceled)
                        {
                            // The controller is cleared before the first await, so readings still
                            // queued behind this one, and the done event, are ignored.
                            var controller = _controller;
                            // Because _controller is now null, the done handler also fails its
                            // check, so a cancelled run produces exactly one tab, from this path.
                            _controller = null;

                            //
                            // Cancel test, manually.
                            //
                            try { await Device.SendAbortTestRequestAsync(); } catch (Exception) { }

                            //
                            // Clean-up.
                            //
                            await controller.CloseAsync();
                            // InTest is cleared only after the abort request and the dialog close
                            // have been awaited, so StartTestCommand stays disabled until this
                            // cleanup has finished.
                            InTest = false;
                            NewTest = false;
                            // A cancelled run still yields a tab holding the readings gathered so
                            // far. This call must come before _tubeInfo is cleared on the
                            // following lines, because OnTestCompleted reads the tube's name, data
                            // and index.
                            OnTestCompleted(_measurements);
                            _measurements = null;
                            _tubeInfo = null;
                        }
                    }
                }));
            };

            // An abort reported by the device ends the run without a tab. Unlike the done and
            // cancel paths, the readings collected so far are dropped.
            Device.OnTestAbortReceived += (o, args) =>
            {
                //
                // Already in UI thread?
                //
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                {
                    //
                    // A test is in progress.
                    //
                    if (InTest && _controller != null)
                    {
                        //
                        // Clean-up.
                        //
                        await _controller.CloseAsync();
                        // Clearing the controller before the message is awaited makes later events
                        // for this run fail the null check. InTest stays true until the user
                        // dismisses the message, which keeps StartTestCommand disabled meanwhile.
                        _controller = null;
                        // The abort message comes from the device event arguments and is shown as
                        // the dialog text.
                        await DialogManager.ShowMessageAsync(Window, "Test Cancelled...", args.Message);
                        InTest = false;
                        NewTest = false;
                        _measurements = null;
                        _tubeInfo = null;
                    }
                }));
            };

            // A device error is handled like an abort, with a different dialog title; the
            // collected readings are discarded and no tab is created.
            Device.OnTestErrorReceived += (o, args) =>
            {
                //
                // Already in UI thread?
                //
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                {
                    //
                    // A test is in progress.
                    //
                    if (InTest && _controller != null)
                    {
                        //
                        // Clean-up.
                        //
                        await _controller.CloseAsync();
                        // As in the abort path, the controller is cleared first so that queued
                        // readings or a done event for the same run are ignored.
                        _controller = null;
                        await DialogManager.ShowMessageAsync(Window, "Test Error...", args.Message);
                        InTest = false;
                        NewTest = false;
                        _measurements = null;
                        _tubeInfo = null;
                    }
                }));
            };

            // Normal end of a run. It is handled only if the progress dialog is still open, which
            // is not the case after a user cancel, an abort or an error.
            Device.OnTestDoneReceived += (o, args) =>
            {
                //
                // Already in UI thread?
                //
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(async () =>
                {
                    //
                    // A test is in progress.
                    //
                    if (InTest && _controller != null)
                    {
                        //
                        // Clean-up.
                        //
                        await _controller.CloseAsync();
                        // Clearing the controller and InTest before creating the tab means any
                        // readings still queued behind this event fail their checks and are not
                        // added.
                        _controller = null;
                        InTest = false;
                        NewTest = false;

                        //
                        // Create measurements.
                        //
                        if (_measurements != null)
                        {
                            // The null check covers a done event processed before StartTestCommand
                            // created _measurements. In that case the dialog closes but no tab is
                            // added.
                            OnTestCompleted(_measurements);
                        }

                        // The run state is cleared only after OnTestCompleted, because that method
                        // reads _tubeInfo and _testSettings.
                        _measurements = null;
                        _tubeInfo = null;
                    }
                }));
            };
        }

        /// <summary>
        /// Turns a run's readings into a new unsaved document tab. It captures the current title,
        /// the settings, the tube details and a clone of the readings, so callers must invoke it
        /// before clearing _tubeInfo. A null _tubeInfo at this point would throw on the first
        /// member access.
        /// </summary>
        private void OnTestCompleted(Measurements measurements)
        {
            var file = new DaedalosFile
            {
                Timestamp = DateTime.Now,
                Title = NewTestTitle,
                TestSettings = _testSettings,
                TubeData = _tubeInfo.TubeData,
                TubeName = _tubeInfo.TubeName,
                TubeIndex = _tubeInfo.TubeIndex,
                Measurements = measurements.Clone()
            };
            // The trailing '*' marks the tab as unsaved, and TabContentType.New is the type that
            // SaveDocumentCommand's can-execute predicate looks for. For example, the title
            // "NewTest" gives the header "NewTest*" until the tab is saved.
            var result = new TabContent(TabContentType.New, $"{file.Title}*", new TestPage(Window, file));

            //
            // Add new test.
            //
            TabContents.Add(result);
            OnPropertyChanged("TabContents");
            // CurrentTabContent's setter does not raise PropertyChanged itself, hence the explicit
            // notification that follows.
            CurrentTabContent = result;
            OnPropertyChanged("CurrentTabContent");
            // The save command's availability depends on the current tab's type, so it is
            // re-evaluated here. InvalidateRequerySuggested additionally asks WPF to re-query
            // command states in general, which matters for the compare command because its
            // condition depends on the tab count.
            SaveDocumentCommand.InvalidateCanExecute();
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Properties
        //
        // Device
        //
        public DaedalosDevice Device
        {
            // Assigned once in the constructor. Its IsPortOpen value decides whether the connect,
            // disconnect and new-test commands can run.
            get; internal set;
        }

        //
        // Window.
        //
        public MainWindow Window
        {
            // The window passed to the constructor. Dialogs are shown over it, and the connect and
            // disconnect commands write to its StatusIcon and StatusText elements directly.
            get; internal set;
        }

        //
        // Dragablz
        //
        public ItemActionCallback ClosingTabItemHandler
        {
            // Exposes the close handler to the tab control's binding. Each read of this property
            // creates a new delegate over the same method.
            get { return ClosingTabItemHandlerImpl; }
        }
        /// <summary>
        /// Runs as an async void callback, so the tab control does not wait for it. The decision to
        /// close the tab is made after the control's own handling has already returned.
        /// </summary>
        async void ClosingTabItemHandlerImpl(ItemActionCallbackArgs<Dragablz.TabablzControl> args)
        {
            // Cancelling the control's default close first keeps the tab from disappearing while
            // the confirmation dialog is awaited. Removal is then done by hand below, only when it
            // is allowed.
            args.Cancel();

            //
            // Get the item.
            //
            TabContent item = (TabContent)args.DragablzItem.DataContext;
            // Only unsaved test results (type New) ask for confirmation. A tab loaded from disk or
            // already saved is removed at once.
            if (item != null)
            {
                //
                // Ask about closing unsaved document.
                //
                if (item.Type == TabContentType.New &&
                    await DialogManager.ShowMessageAsync(Window, "Usaved Test Data...", "This tab contains usaved test data that will be lost once you close it. Are you sure that you want to close it?", MessageDialogStyle.AffirmativeAndNegative)
                    == MessageDialogResult.Negative)
                {
                    //
                    // Keep it.
                    //
                    return;
                }

                //
                // Remove it.
                //
                TabContents.Remove(item);
            }

            // Reached after a removal, or when the item had no content. The save command is
            // re-evaluated because the closed tab may have been the current unsaved one.
            OnPropertyChanged("TabContents");
            // SaveDocumentCommand's predicate reads CurrentTabContent, which may now refer to a
            // tab that has been removed or replaced by the control.
            SaveDocumentCommand.InvalidateCanExecute();
        }

        //
        // Tab Contents.
        //
        public ObservableCollection<TabContent> TabContents
        {
            // Each TabContent holds a header, a type (New for unsaved run results, Open for loaded
            // or saved files) and a TestPage wrapping the file.
            get; internal set;
        }

        //
        // Current Tab Content.
        //
        public TabContent CurrentTabContent
        {
            get
            {
                return _currentTabContent;
            }
            set
            {
                //
                // Check if changed.
                //
                if (value != _currentTabContent)
                {
                    // Only the save command is refreshed here and no PropertyChanged is raised, so
                    // code that sets this property raises the notification itself.
                    _currentTabContent = value;
                    SaveDocumentCommand.InvalidateCanExecute();
                }
            }
        }

        //
        // ComboBoxes.
        //
        public ObservableCollection<TubeInfo> Tubes
        {
            // Filled by NewDocumentCommand from the device's library. Each TubeInfo keeps the
            // library index it was fetched with, and that index is what StartTestCommand sends to
            // the device.
            get; internal set;
        }
        /// <summary>
        /// Rebuilt by OnNewTestTubeSelected: two entries for a tube whose data marks it dual, one
        /// entry otherwise.
        /// </summary>
        public ObservableCollection<PartInfo> Parts
        {
            get; internal set;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Creates every command. Each command is a CommandBase built from an execute delegate and,
        /// where given, a can-execute predicate. Commands that change the connection or the tab
        /// list re-evaluate the other commands' states after they finish, since those states depend
        /// on IsPortOpen and on the current tab.
        /// </summary>
        private void CreateCommands()
        {
            //
            // ConnectDeviceCommand
            //
            ConnectDeviceCommand = new CommandBase(async (s, e) =>
                {
                    var isCancelled = false;
                    // GetPortNames lists the serial ports present at this moment. An empty list
                    // skips the loop and leads straight to the not-found message.
                    var ports = SerialPort.GetPortNames();
                    var portDetected = string.Empty;
                    var settings = new MetroDialogSettings { AnimateShow = true };
                    // The true argument makes the progress dialog cancelable. The loop checks
                    // IsCanceled only before each new port, so a probe already in progress runs to
                    // completion first.
                    var controller = await DialogManager.ShowProgressAsync(Window, "Please wait...", "Searching for EvsaRio...", true, settings);

                    controller.SetIndeterminate();
                    // Each port is probed with a throwaway device object, so the shared Device is
                    // opened only on a confirmed port. The loop does not stop at the first match,
                    // so if two ports answer with a normal status, the later one in the list is
                    // used. For example, if COM3 and COM5 both answer, portDetected ends as COM5.
                    foreach (var port in ports)
                    {
                        //
                        // Check for cancellation.
                        //
                        if (controller.IsCanceled)
                        {
                            isCancelled = true;
                            break;
                        }

                        //
                        // Update UI.
                        //
                        controller.SetMessage($"Searching for EvsaRio on {port}...");
                        // The status area turns orange for each port tried and is set to its final
                        // color only after the loop.
                        Window.StatusIcon.Foreground = new SolidColorBrush(Colors.Orange);
                        Window.StatusText.Text = "Connecting to EvsaRio...";

                        //
                        // Open serial port.
                        //
                        var device = new DaedalosDevice();
                        // A port on which Start returns false is skipped without sending any
                        // request, and nothing needs stopping for it.
                        if (device.Start(port, 115200))
                        {
                            //
                            // Try to communicate with it.
                            //
                            try
                            {
                                // TimeoutAfter bounds the wait for a status reply to five seconds,
                                // so a silent port delays the search by at most that long. Any
                                // exception, including one for a missed deadline, lands in the
                                // empty catch, and the port is treated as not found.
                                var response = await device.SendGetStatusRequestAsync().TimeoutAfter(TimeSpan.FromSeconds(5));
                                if (response != null)
                                {
                                    // Only a Normal status marks the port. A reply with any other
                                    // code is treated the same as no reply.
                                    if (response.StatusCode == StatusCodes.Normal)
                                    {
                                        portDetected = port;
                                    }
                                }
                            }
                            catch (Exception) { } // No communication.

                            //
                            // Terminate serial port.
                            //
                            device.Stop();
                            // Every probe device that was started is stopped and disposed, whether
                            // or not it answered. This releases the port before the shared Device
                            // opens it after the loop.
                            device.Dispose();
                        }
                    }

                    //
                    // Close window.
                    //
                    await controller.CloseAsync();

                    //
                    // Connected.
                    //
                    if (!string.IsNullOrWhiteSpace(portDetected))
                    {
                        // Opens the detected port on the shared Device, using the same 115200
                        // value that the probe used.
                        Device.Start(portDetected, 115200);
                        Window.StatusIcon.Foreground = new SolidColorBrush(Colors.Green);
                        Window.StatusText.Text = $"Connected to EvsaRio on {portDetected}";
                    }
                    else
                    {
                        Window.StatusIcon.Foreground = new SolidColorBrush(Colors.Red);
                        Window.StatusText.Text = "Diconnected from EvsaRio";
                        // A cancelled search skips the not-found message but still shows the
                        // disconnected status.
                        if (!isCancelled)
                        {
                            await DialogManager.ShowMessageAsync(Window, "No Weldavio Daedalos Device Found", "Please make sure that your daedalos device is connected on a USB port and that it is configured to accept communication (online mode).");
                        }
                    }

                    //
                    // Update UI.
                    //
                    ConnectDeviceCommand.InvalidateCanExecute();
                    // The connect, disconnect and new-test predicates all read Device.IsPortOpen,
                    // so all three are refreshed after the connection state may have changed.
                    DisconnectDeviceCommand.InvalidateCanExecute();
                    NewDocumentCommand.InvalidateCanExecute();
                },
                (s, e) =>
                {
                    //
                    // Only if not connected.
                    //
                    return !Device.IsPortOpen;
                });

            //
            // DisconnectDeviceCommand
            //
            DisconnectDeviceCommand = new CommandBase((s, e) =>
            {
                //
                // Disconnect.
                //
                if (Device.IsPortOpen)
                {
                    // Stop closes the port, which flips IsPortOpen. The refresh below then
                    // re-enables connect and disables disconnect and new test.
                    Device.Stop();
                    Window.StatusIcon.Foreground = new SolidColorBrush(Colors.Red);
                    Window.StatusText.Text = "Diconnected from EvsaRio";
                }

                //
                // Update UI.
                //
                ConnectDeviceCommand.InvalidateCanExecute();
                DisconnectDeviceCommand.InvalidateCanExecute();
                NewDocumentCommand.InvalidateCanExecute();
            },
            (s, e) =>
            {
                //
                // Only if connected.
                //
                return Device.IsPortOpen;
            });

            //
            // NewDocumentCommand
            //
            NewDocumentCommand = new CommandBase(async (s, e) =>
            {
                //
                // Wait for controller.
                //
                var settings = new MetroDialogSettings { AnimateShow = true };
                // The dialog is cancelable, but cancellation is honored only between the status
                // request and the library requests, never in the middle of a request.
                var controller = await DialogManager.ShowProgressAsync(Window, "Please wait...", "Contacting Daedalos...", true, settings);
                controller.SetIndeterminate();
                var error = string.Empty;
                var status = true;

                //
                // Check if Daedalos not connected.
                //
                if (!Device.IsPortOpen)
                {
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", error);
                    return;
                }

                //
                // Communicate with Daedalos.
                //
                try
                {
                    // A null response counts as success. Only a non-Normal status code or an
                    // exception marks an error. For example, a status code of 0x1F produces the
                    // message "... unexpected code (1F)", because ToString("X") formats the code
                    // as uppercase hexadecimal.
                    var response = await Device.SendGetStatusRequestAsync();
                    if (response != null)
                    {
                        if (response.StatusCode != StatusCodes.Normal)
                        {
                            status = false;
                            error = $"Daedalos responded with an unexpected code ({response.StatusCode.ToString("X")})";
                        }
                    }
                }
                catch (Exception ex)
                {
                    status = false;
                    error = ex.Message;
                }

                //
                // Cancelled by user.
                //
                if (controller.IsCanceled)
                {
                    // A request already sent completes before the user's cancel is noticed here,
                    // and a cancel takes precedence over any error that request reported.
                    await controller.CloseAsync();
                    return;
                }

                //
                // Error occurred.
                //
                if (!status)
                {
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", error);
                    return;
                }

                //
                // Reset tube data.
                //
                controller.SetMessage("Fetching tube library data...");
                // The old list is cleared before the fetch, so after a failure or a cancel the
                // tube list holds only the entries received before the stop.
                Tubes.Clear();

                //
                // Get list of tubes.
                //
                try
                {
                    //
                    // Get information.
                    //
                    var response = await Device.SendGetLibraryInfoRequestAsync();
                    if (response != null)
                    {
                        // The library info reports how many entries exist, and one data request is
                        // sent per entry, in index order. Any exception stops the loop and leaves
                        // the entries fetched so far in Tubes.
                        var tubes = response.NumberOfEntries;
                        for (var i = 0; i < tubes; i++)
                        {
                            var libraryData = await Device.SendGetLibraryDataRequestAsync(i);
                            if (libraryData != null)
                            {
                                // The library index i is stored with the entry rather than derived
                                // from its position in Tubes. For example, with three entries
                                // where entry 1 returns null, Tubes holds entries 0 and 2 at
                                // positions 0 and 1, and StartTestCommand still sends index 2 for
                                // the second one.
                                Tubes.Add(new TubeInfo(libraryData.TubeName, libraryData.TubeInfo, i));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    status = false;
                    error = ex.Message;
                }

                //
                // Cancelled by user.
                //
                if (controller.IsCanceled)
                {
                    await controller.CloseAsync();
                    return;
                }

                //
                // Error occurred.
                //
                if (!status)
                {
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", error);
                    return;
                }

                //
                // No tube information returned.
                //
                if (Tubes.Count == 0)
                {
                    // Reached when the library reported zero entries or when every entry request
                    // returned null.
                    await controller.CloseAsync();
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", "No tube found in daedalos library");
                    return;
                }

                //
                // Close controller.
                //
                await controller.CloseAsync();

                //
                // Create a new test.
                //
                NewTest = true;
                // OnTestCompleted reads this title for the file and for the tab header, so every
                // run started from this library produces a tab named "NewTest*" unless the title
                // is changed in between.
                NewTestTitle = "NewTest";

                //
                // Update UI.
                //
                OnPropertyChanged("Tubes");
                // The index passes through 1 on its way to 0, so it really changes even when it
                // was already 0 from an earlier library, and the first tube is selected afresh.
                SelectedTubeIndex = 1;
                SelectedTubeIndex = 0;
                // The part choice is reset to the first entry of Parts, whatever that list
                // currently holds.
                SelectedPartIndex = 0;
            },
            (s, e) =>
            {
                //
                // Only if connected.
                //
                return Device.IsPortOpen;
            });

            //
            // OpenDocumentCommand
            //
            OpenDocumentCommand = new CommandBase(async (s, e) =>
            {
                //
                // Configure open file dialog box
                //
                var dlg = new OpenFileDialog();
                dlg.DefaultExt = ".daedalos"; // Default file extension
                dlg.Filter = "Daedalos Files (*.daedalos)|*.daedalos"; // Filter files by extension
                dlg.CheckFileExists = true;
                dlg.RestoreDirectory = true;
                // Several files may be picked at once, and each is loaded into its own tab below.
                dlg.Multiselect = true;
                dlg.Title = "Open Daedalos File";

                //
                // Present open file dialog.
                //
                bool? result;
                // Any exception from showing the dialog is reported with a generic message and
                // ends the command without loading anything.
                try
                {
                    result = dlg.ShowDialog();
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(Window, "Unexpected Error Occurred...", "An error occurred trying to open a file");
                    return;
                }

                //
                // Process open file dialog box results
                //
                if (result == true)
                {
                    //
                    // Load all files.
                    //
                    foreach (var filename in dlg.FileNames)
                    {
                        //
                        // Load daedalos file.
                        //
                        var file = new DaedalosFile();
                        // Files load independently. A file that fails to load shows the error and
                        // the loop continues with the next one, so earlier and later files still
                        // open.
                        try
                        {
                            await file.LoadAsync(filename);
                        }
                        catch
                        {
                            await DialogManager.ShowMessageAsync(Window, "Unexpected Error Occurred...", "An error occurred trying to open a file");
                            continue;
                        }
                        // Loaded files are tagged Open, so the save command stays disabled for
                        // them and closing them asks no question. The file's own title becomes the
                        // header without a '*'.
                        var tab = new TabContent(TabContentType.Open, file.Title, new TestPage(Window, file));

                        //
                        // Add new test.
                        //
                        TabContents.Add(tab);
                        OnPropertyChanged("TabContents");
                        // Each loaded tab becomes current in turn, so after a multi-file open the
                        // last file's tab is the current one.
                        CurrentTabContent = tab;
                        OnPropertyChanged("CurrentTabContent");
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            });

            //
            // SaveDocumentCommand
            //
            SaveDocumentCommand = new CommandBase(async (s, e) =>
            {
                // The tab is captured before the save dialog opens, so the tab that gets saved is
                // the one that was current when the command ran.
                var content = CurrentTabContent;
                if (content == null)
                {
                    return;
                }

                //
                // Configure save file dialog box
                //
                var dlg = new SaveFileDialog();
                // Unlike the open dialog, no existence check is set here, so the chosen path may
                // name a new file.
                dlg.DefaultExt = ".daedalos"; // Default file extension
                dlg.Filter = "Daedalos Files (*.daedalos)|*.daedalos"; // Filter files by extension
                dlg.RestoreDirectory = true;
                dlg.Title = "Save Daedalos File";

                //
                // Present save file dialog.
                //
                bool? result;
                try
                {
                    result = dlg.ShowDialog();
                }
                catch
                {
                    await DialogManager.ShowMessageAsync(Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                    return;
                }

                //
                // Process save file dialog box results
                //
                if (result == true)
                {
                    //
                    // Get file to save.
                    //
                    var page = (TestPage)content.Content;
                    // A tab without a page, model or file is silently skipped, leaving its type
                    // and header unchanged.
                    if (page == null || page.Model == null || page.Model.File == null)
                    {
                        return;
                    }
                    try
                    {
                        // If the write fails, the message is shown and the method returns before
                        // the type change, so the tab keeps its '*' and can be saved again.
                        await page.Model.File.SaveAsync(dlg.FileName);
                    }
                    catch
                    {
                        await DialogManager.ShowMessageAsync(Window, "Unexpected Error Occurred...", "An error occurred trying to save a file");
                        return;
                    }
                    // Switching the type to Open disables the save command for this tab and
                    // removes the close confirmation.
                    content.Type = TabContentType.Open;
                    // TrimEnd removes every trailing '*', so "NewTest*" becomes "NewTest" and a
                    // title that itself ended in '*' would lose that character too.
                    content.Header = content.Header.TrimEnd('*');
                    SaveDocumentCommand.InvalidateCanExecute();
                    CommandManager.InvalidateRequerySuggested();
                }
            },
            (s, e) =>
            {
                //
                // Only if New Test document is open.
                //
                return CurrentTabContent != null && CurrentTabContent.Type == TabContentType.New;
            });

            //
            // AboutCommand
            //
            AboutCommand = new CommandBase(async (s, e) =>
            {
                var settings = new MetroDialogSettings { AnimateShow = true };
                // The dialog text combines the executing assembly's version number with a fixed
                // website line.
                var version = $"Version: {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}\nWebsite: http://www.tube-tester.example/";
                await DialogManager.ShowMessageAsync(Window, "Weldavio Devices - Daedalos", version, MessageDialogStyle.Affirmative, settings);
            });

            //
            // StartTestCommand
            //
            StartTestCommand = new CommandBase(async (s, e) =>
            {
                //
                // Check test parameters.
                //
                _tubeInfo = SelectedTubeInfo;
                // SelectedTubeInfo and SelectedPartInfo are set from outside this class. A missing
                // selection stops the command before InTest is set, so nothing has to be undone.
                if (_tubeInfo == null)
                {
                    await DialogManager.ShowMessageAsync(Window, "Test Parameters Error...", "No tube selected");
                    return;
                }
                // The part's PartToTest value goes into the settings, so choosing "All" for a
                // single tube sends the same value as "First Half".
                var part = SelectedPartInfo;
                if (part == null)
                {
                    await DialogManager.ShowMessageAsync(Window, "Test Parameters Error...", "No part selected");
                    return;
                }

                //
                // New test information.
                //
                _testSettings = new TestSettings
                {
                    TubeIdx = _tubeInfo.TubeIndex,
                    PartToTest = part.PartToTest,
                    VminVolts = MinimumVoltageValue,
                    VmaxVolts = MaximumVoltageValue,
                    VStepVolts = StepVoltageValue,
                    IminMa = MinimumCurrentValue,
                    ImaxMa = MaximumCurrentValue,
                    IStepMa = StepCurrentValue,
                };

                //
                // Test in progress.
                //
                InTest = true;

                //
                // Wait for controller.
                //
                var success = true;
                var message = string.Empty;
                var settings = new MetroDialogSettings { AnimateShow = true };
                // The progress dialog is kept in _controller rather than in a local variable
                // because the device handlers update and close it after this command has returned.
                _controller = await DialogManager.ShowProgressAsync(Window, "Testing...", "Contacting Daedalos...", true, settings);
                _controller.SetIndeterminate();

                //
                // Daedalos not connected.
                //
                if (!Device.IsPortOpen)
                {
                    // Every early exit repeats the same cleanup: close the dialog, clear
                    // _controller and reset InTest. This makes the handlers ignore later events
                    // and re-enables the command. _tubeInfo and _testSettings stay set and are
                    // overwritten by the next run.
                    await _controller.CloseAsync();
                    _controller = null;
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", message);
                    InTest = false;
                    return;
                }

                //
                // Communicate with Daedalos.
                //
                try
                {
                    // The same status check as in the new-test command: a null reply is accepted,
                    // while a non-Normal code or an exception stops the run before any settings
                    // are sent.
                    var response = await Device.SendGetStatusRequestAsync();
                    if (response != null)
                    {
                        if (response.StatusCode != StatusCodes.Normal)
                        {
                            success = false;
                            message = $"Daedalos responded with an unexpected code ({response.StatusCode.ToString("X")})";
                        }
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    message = ex.Message;
                }

                //
                // Cancelled by user.
                //
                if (_controller.IsCanceled)
                {
                    // A cancel is honored between each of the three requests. After the start
                    // request succeeds, cancellation moves to the measurement handler.
                    await _controller.CloseAsync();
                    _controller = null;
                    InTest = false;
                    return;
                }

                //
                // Some error occurred.
                //
                if (!success)
                {
                    await _controller.CloseAsync();
                    _controller = null;
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", message);
                    InTest = false;
                    return;
                }

                //
                // Set test parameters.
                //
                _controller.SetMessage("Setting test parameters...");
                try
                {
                    // Sends the settings built above. This request precedes the start request, so
                    // the device holds the parameters before the test begins.
                    await Device.SendGetSettingsRequestAsync(_testSettings);
                }
                catch (Exception ex)
                {
                    success = false;
                    message = ex.Message;
                }

                //
                // Cancelled by user.
                //
                if (_controller.IsCanceled)
                {
                    await _controller.CloseAsync();
                    _controller = null;
                    InTest = false;
                    return;
                }

                //
                // Some error occurred.
                //
                if (!success)
                {
                    await _controller.CloseAsync();
                    _controller = null;
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", message);
                    InTest = false;
                    return;
                }

                //
                // Start test.
                //
                _controller.SetMessage("Starting test...");
                try
                {
                    // Once this request returns without error, the dialog is made non-cancelable
                    // and _measurements is created. Only after that point do readings, done, abort
                    // and error events from the device take effect.
                    await Device.SendStartTestRequestAsync();
                }
                catch (Exception ex)
                {
                    success = false;
                    message = ex.Message;
                }

                //
                // Cancelled by user.
                //
                if (_controller.IsCanceled)
                {
                    await _controller.CloseAsync();
                    _controller = null;
                    InTest = false;
                    return;
                }

                //
                // Some error occurred.
                //
                if (!success)
                {
                    // Like the other failure paths, this one does not reset NewTest; only the
                    // device handlers that end a started run clear it.
                    await _controller.CloseAsync();
                    _controller = null;
                    await DialogManager.ShowMessageAsync(Window, "Error Contacting Daedalos...", message);
                    InTest = false;
                    return;
                }

                //
                // Do not allow cancellation until the first reading.
                //
                _controller.SetCancelable(false);

                //
                // Now wait until test ends.
                //
                _measurements = new Measurements();
            },
            (s, e) =>
            {
                //
                // Not in test.
                //
                return !InTest;
            });

            //
            // CompareTestCommand
            //
            CompareTestCommand = new CommandBase(async (s, e) =>
            {
                //
                // Show test selection child window.
                //
                await ChildWindowManager.ShowChildWindowAsync(Window, new TestSelectionChildWindow(this) { IsModal = true }, ChildWindowManager.OverlayFillBehavior.WindowContent);
            },
            (s, e) =>
            {
                //
                // At least two documents.
                //
                return TabContents != null && TabContents.Count > 1;
            });
        }
        /// <summary>
        /// These command properties have public setters but are assigned once by CreateCommands
        /// during construction. The commands refresh one another's states through these properties.
        /// </summary>
        public CommandBase ConnectDeviceCommand
        {
            get; set;
        }
        public CommandBase DisconnectDeviceCommand
        {
            get; set;
        }
        public CommandBase NewDocumentCommand
        {
            get; set;
        }
        public CommandBase OpenDocumentCommand
        {
            get; set;
        }
        /// <summary>
        /// Several places refresh this command's state: the tab close handler, the
        /// CurrentTabContent setter, OnTestCompleted and the save itself.
        /// </summary>
        public CommandBase SaveDocumentCommand
        {
            get; set;
        }
        public CommandBase AboutCommand
        {
            get; set;
        }
        /// <summary>
        /// Its predicate reads only InTest, so it can be invoked with no device connected. The
        /// execute path then reports the error through a message dialog.
        /// </summary>
        public CommandBase StartTestCommand
        {
            get; set;
        }
        /// <summary>
        /// Requires at least two tabs and shows a modal selection window that receives this view
        /// model.
        /// </summary>
        public CommandBase CompareTestCommand
        {
            get; set;
        }
        #endregion

        #region Test Parameters
        //
        // New Test.
        //
        public bool NewTest
        {
            get
            {
                return _newTest;
            }
            set
            {
                // The setter raises PropertyChanged on every assignment, even when the value is
                // unchanged; every notifying property in this class follows the same pattern.
                _newTest = value;
                // Set to true by the new-test command after a library loads, and back to false
                // whenever a started run ends through a device handler or a user cancel.
                OnPropertyChanged("NewTest");
            }
        }

        //
        // In Test.
        //
        public bool InTest
        {
            get
            {
                return _inTest;
            }
            set
            {
                // Bindings see this change immediately, but command states are refreshed only when
                // the command system re-queries them.
                _inTest = value;
                OnPropertyChanged("InTest");
            }
        }

        //
        // New Test Title.
        //
        public string NewTestTitle
        {
            get
            {
                return _newTestTitle;
            }
            set
            {
                // OnTestCompleted uses this value for both the file title and the tab header.
                _newTestTitle = value;
                OnPropertyChanged("NewTestTitle");
            }
        }

        //
        // Selected Tube.
        //
        public TubeInfo SelectedTubeInfo
        {
            // A plain auto-property with no change notification; it is read only when
            // StartTestCommand runs.
            get;
            set;
        }

        //
        // Selected Part.
        //
        public PartInfo SelectedPartInfo
        {
            // Read only by StartTestCommand, which stops with a message when it is null.
            get;
            set;
        }

        //
        // Selected Tube Index.
        //
        public int SelectedTubeIndex
        {
            get
            {
                return _selectedTubeIndex;
            }
            set
            {
                // Nothing in this class keeps this index in step with SelectedTubeInfo; it is set
                // only by the new-test command.
                _selectedTubeIndex = value;
                OnPropertyChanged("SelectedTubeIndex");
            }
        }

        //
        // Selected Part Index.
        //
        public int SelectedPartIndex
        {
            get
            {
                return _selectedPartIndex;
            }
            set
            {
                // Reset to 0 after a tube is chosen and after a library loads.
                _selectedPartIndex = value;
                OnPropertyChanged("SelectedPartIndex");
            }
        }

        //
        // Measurement Count Text.
        //
        public string MeasurementCountText
        {
            get
            {
                return _measurementCountText;
            }
            set
            {
                // Written only by UpdateMeasurementCountText, which leaves it empty whenever the
                // current ranges give no valid sweep.
                _measurementCountText = value;
                OnPropertyChanged("MeasurementCountText");
            }
        }

        //
        // Mimimum Voltage Minimum.
        //
        public int MinimumVoltageMinimum
        {
            get
            {
                return _minimumVoltageMinimum;
            }
            set
            {
                _minimumVoltageMinimum = value;
                OnPropertyChanged("MinimumVoltageMinimum");
            }
        }

        //
        // Mimimum Voltage Maximum.
        //
        public int MinimumVoltageMaximum
        {
            get
            {
                return _minimumVoltageMaximum;
            }
            set
            {
                // OnNewTestTubeSelected sets this bound to the tube's MaxPlateVolts.
                _minimumVoltageMaximum = value;
                OnPropertyChanged("MinimumVoltageMaximum");
            }
        }

        //
        // Mimimum Voltage Step.
        //
        public int MinimumVoltageStep
        {
            get
            {
                return _minimumVoltageStep;
            }
            set
            {
                // The increment is set to 10 for every tube.
                _minimumVoltageStep = value;
                OnPropertyChanged("MinimumVoltageStep");
            }
        }

        //
        // Mimimum Voltage Value.
        //
        public int MinimumVoltageValue
        {
            get
            {
                return _minimumVoltageValue;
            }
            set
            {
                // StartTestCommand copies this value into VminVolts, and
                // UpdateMeasurementCountText uses it as the sweep start.
                _minimumVoltageValue = value;
                OnPropertyChanged("MinimumVoltageValue");
            }
        }

        //
        // Step Voltage Minimum.
        //
        public int StepVoltageMinimum
        {
            get
            {
                return _stepVoltageMinimum;
            }
            set
            {
                // Step voltage bounds are 1 to 200 for every tube, independent of the tube's
                // limits.
                _stepVoltageMinimum = value;
                OnPropertyChanged("StepVoltageMinimum");
            }
        }

        //
        // Step Voltage Maximum.
        //
        public int StepVoltageMaximum
        {
            get
            {
                return _stepVoltageMaximum;
            }
            set
            {
                _stepVoltageMaximum = value;
                OnPropertyChanged("StepVoltageMaximum");
            }
        }

        //
        // Step Voltage Step.
        //
        public int StepVoltageStep
        {
            get
            {
                return _stepVoltageStep;
            }
            set
            {
                _stepVoltageStep = value;
                OnPropertyChanged("StepVoltageStep");
            }
        }

        //
        // Step Voltage Value.
        //
        public int StepVoltageValue
        {
            get
            {
                return _stepVoltageValue;
            }
            set
            {
                // StartTestCommand copies this value into VStepVolts; UpdateMeasurementCountText
                // requires it to fit within the voltage span.
                _stepVoltageValue = value;
                OnPropertyChanged("StepVoltageValue");
            }
        }

        //
        // Maximum Voltage Minimum.
        //
        public int MaximumVoltageMinimum
        {
            get
            {
                return _maximumVoltageMinimum;
            }
            set
            {
                _maximumVoltageMinimum = value;
                OnPropertyChanged("MaximumVoltageMinimum");
            }
        }

        //
        // Maximum Voltage Maximum.
        //
        public int MaximumVoltageMaximum
        {
            get
            {
                return _maximumVoltageMaximum;
            }
            set
            {
                // Like the minimum voltage's upper bound, this follows the tube's MaxPlateVolts.
                _maximumVoltageMaximum = value;
                OnPropertyChanged("MaximumVoltageMaximum");
            }
        }

        //
        // Maximum Voltage Step.
        //
        public int MaximumVoltageStep
        {
            get
            {
                return _maximumVoltageStep;
            }
            set
            {
                _maximumVoltageStep = value;
                OnPropertyChanged("MaximumVoltageStep");
            }
        }

        //
        // Maximum Voltage Value.
        //
        public int MaximumVoltageValue
        {
            get
            {
                return _maximumVoltageValue;
            }
            set
            {
                // StartTestCommand copies this value into VmaxVolts. It starts at the tube's
                // limit, so a fresh selection sweeps up to the maximum.
                _maximumVoltageValue = value;
                OnPropertyChanged("MaximumVoltageValue");
            }
        }

        //
        // Minimum Current Minimum.
        //
        public float MinimumCurrentMinimum
        {
            get
            {
                return _minimumCurrentMinimum;
            }
            set
            {
                _minimumCurrentMinimum = value;
                OnPropertyChanged("MinimumCurrentMinimum");
            }
        }

        //
        // Minimum Current Maximum.
        //
        public float MinimumCurrentMaximum
        {
            get
            {
                return _minimumCurrentMaximum;
            }
            set
            {
                // OnNewTestTubeSelected sets this bound to the tube's MaxCathodeMa.
                _minimumCurrentMaximum = value;
                OnPropertyChanged("MinimumCurrentMaximum");
            }
        }

        //
        // Minimum Current Step.
        //
        public float MinimumCurrentStep
        {
            get
            {
                return _minimumCurrentStep;
            }
            set
            {
                _minimumCurrentStep = value;
                OnPropertyChanged("MinimumCurrentStep");
            }
        }

        //
        // Minimum Current Value.
        //
        public float MinimumCurrentValue
        {
            get
            {
                return _minimumCurrentValue;
            }
            set
            {
                // StartTestCommand copies this value into IminMa; it starts at 1.0 for every tube.
                _minimumCurrentValue = value;
                OnPropertyChanged("MinimumCurrentValue");
            }
        }

        //
        // Step Current Minimum.
        //
        public float StepCurrentMinimum
        {
            get
            {
                return _stepCurrentMinimum;
            }
            set
            {
                // Step current bounds are 0.1 to 100.0 for every tube, independent of the tube's
                // limits.
                _stepCurrentMinimum = value;
                OnPropertyChanged("StepCurrentMinimum");
            }
        }

        //
        // Step Current Maximum.
        //
        public float StepCurrentMaximum
        {
            get
            {
                return _stepCurrentMaximum;
            }
            set
            {
                _stepCurrentMaximum = value;
                OnPropertyChanged("StepCurrentMaximum");
            }
        }

        //
        // Step Current Step.
        //
        public float StepCurrentStep
        {
            get
            {
                return _stepCurrentStep;
            }
            set
            {
                _stepCurrentStep = value;
                OnPropertyChanged("StepCurrentStep");
            }
        }

        //
        // Step Current Value.
        //
        public float StepCurrentValue
        {
            get
            {
                return _stepCurrentValue;
            }
            set
            {
                // StartTestCommand copies this value into IStepMa; UpdateMeasurementCountText
                // requires it to fit within the current span.
                _stepCurrentValue = value;
                OnPropertyChanged("StepCurrentValue");
            }
        }

        //
        // Maximum Current Minimum.
        //
        public float MaximumCurrentMinimum
        {
            get
            {
                return _maximumCurrentMinimum;
            }
            set
            {
                _maximumCurrentMinimum = value;
                OnPropertyChanged("MaximumCurrentMinimum");
            }
        }

        //
        // Maximum Current Maximum.
        //
        public float MaximumCurrentMaximum
        {
            get
            {
                return _maximumCurrentMaximum;
            }
            set
            {
                // Like the minimum current's upper bound, this follows the tube's MaxCathodeMa.
                _maximumCurrentMaximum = value;
                OnPropertyChanged("MaximumCurrentMaximum");
            }
        }

        //
        // Maximum Current Step.
        //
        public float MaximumCurrentStep
        {
            get
            {
                return _maximumCurrentStep;
            }
            set
            {
                _maximumCurrentStep = value;
                OnPropertyChanged("MaximumCurrentStep");
            }
        }

        //
        // Maximum Current Value.
        //
        public float MaximumCurrentValue
        {
            get
            {
                return _maximumCurrentValue;
            }
            set
            {
                // StartTestCommand copies this value into ImaxMa; it starts at the tube's
                // MaxCathodeMa.
                _maximumCurrentValue = value;
                OnPropertyChanged("MaximumCurrentValue");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets every parameter range from the chosen tube and rebuilds the parts list. Voltage
        /// upper bounds come from MaxPlateVolts and current upper bounds from MaxCathodeMa; the
        /// other bounds and starting values are fixed. For example, a tube with MaxPlateVolts 300
        /// and MaxCathodeMa 20 starts with voltages 100 to 300 in steps of 10 and currents 1 to 20
        /// in steps of 1. The method does not refresh MeasurementCountText itself.
        /// </summary>
        public void OnNewTestTubeSelected(TubeInfo tube)
        {
            //
            // Update the UI parameters.
            //
            MinimumVoltageMinimum = 0;
            MinimumVoltageMaximum = tube.TubeData.MaxPlateVolts;
            MinimumVoltageStep = 10;
            // The starting minimum of 100 does not depend on the tube, unlike the maximum, which
            // starts at the tube's own limit.
            MinimumVoltageValue = 100;

            StepVoltageMinimum = 1;
            StepVoltageMaximum = 200;
            StepVoltageStep = 10;
            StepVoltageValue = 10;

            MaximumVoltageMinimum = 0;
            MaximumVoltageMaximum = tube.TubeData.MaxPlateVolts;
            MaximumVoltageStep = 10;
            MaximumVoltageValue = tube.TubeData.MaxPlateVolts;

            MinimumCurrentMinimum = 0.0f;
            MinimumCurrentMaximum = tube.TubeData.MaxCathodeMa;
            // The current controls share an increment of 0.5 for their minimum and maximum, while
            // the step control's own bounds are set separately below.
            MinimumCurrentStep = 0.5f;
            MinimumCurrentValue = 1.0f;

            StepCurrentMinimum = 0.1f;
            StepCurrentMaximum = 100.0f;
            StepCurrentStep = 0.5f;
            StepCurrentValue = 1.0f;

            MaximumCurrentMinimum = 0.0f;
            MaximumCurrentMaximum = tube.TubeData.MaxCathodeMa;
            MaximumCurrentStep = 0.5f;
            MaximumCurrentValue = tube.TubeData.MaxCathodeMa;

            // The parts list is cleared and refilled on each tube selection, so a part chosen for
            // a previous tube does not carry over.
            Parts.Clear();
            // Only an IsDual value of exactly 1 gives two parts; any other value gives the single
            // "All" entry.
            if (tube.TubeData.IsDual == 1)
            {
                Parts.Add(new PartInfo("First Half", EvsaRio.SDK.Constants.PartToTest.FirstHalf));
                Parts.Add(new PartInfo("Second Half", EvsaRio.SDK.Constants.PartToTest.SecondHalf));
            }
            else
            {
                // The single entry sends PartToTest.FirstHalf to the device, the same value as the
                // dual tube's first half.
                Parts.Add(new PartInfo("All", EvsaRio.SDK.Constants.PartToTest.FirstHalf));
            }
            // Parts is an observable collection, but the explicit notification also covers
            // bindings that read the property itself.
            OnPropertyChanged("Parts");
            SelectedPartIndex = 0;
        }

        /// <summary>
        /// Recomputes the message that predicts how many readings a run will take. It first clears
        /// the text, then returns early when either range is empty or inverted or is narrower than
        /// its step. Otherwise it multiplies the number of voltage points by the number of current
        /// points.
        /// </summary>
        public void UpdateMeasurementCountText()
        {
            //
            // Init text.
            //
            MeasurementCountText = string.Empty;
            // Equal bounds count as invalid. For example, a minimum voltage of 300 with a maximum
            // of 300 leaves the text empty.
            if (MinimumVoltageValue >= MaximumVoltageValue ||
                MinimumCurrentValue >= MaximumCurrentValue)
            {
                return;
            }

            //
            // Check step values.
            //
            if (MaximumVoltageValue - MinimumVoltageValue < StepVoltageValue ||
                MaximumCurrentValue - MinimumCurrentValue < StepCurrentValue)
            {
                // A span narrower than one step gives no text. For example, voltages from 100 to
                // 150 with a step of 100 give a span of 50, which is less than 100.
                return;
            }

            //
            // Calculate the range.
            //
            var voltages = CalculateRange.Range(MinimumVoltageValue, MaximumVoltageValue, StepVoltageValue).ToList();
            // The float overload of CalculateRange.Range produces the current points from the
            // current minimum, maximum and step values.
            var currents = CalculateRange.Range(MinimumCurrentValue, MaximumCurrentValue, StepCurrentValue).ToList();
            // The count is the product of the two range lengths, one reading per voltage and
            // current pair. For example, 21 voltage points and 20 current points give 420, and a
            // count of exactly 1 drops the plural "s".
            var count = voltages.Count * currents.Count;

            //
            // Update text message.
            //
            MeasurementCountText = $"These test settings will produce {count} measurement{(count == 1 ? string.Empty : "s")}";
        }
        #endregion

        #region INotifyPropertyChanged
        //
        // INotifyPropertyChanged Impl.
        //
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName would let a setter omit the name, but every call in this class passes a
        /// literal. Each literal must match the property name exactly for bindings to update.
        /// </summary>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null check skips raising the event when no binding has subscribed yet, as when
            // the constructor sets NewTest.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

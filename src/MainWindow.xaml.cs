using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using EvsaRio.WPF.Common;
using EvsaRio.WPF.ViewModels;

namespace EvsaRio.WPF
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainWindowViewModel(this);
        }

        private void OnTubeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TubeComboBox.SelectedItem is TubeInfo tube && DataContext is MainWindowViewModel model)
            {
                model.OnNewTestTubeSelected(tube);
                model.UpdateMeasurementCountText();
            }
        }

        /// <summary>
        /// The binding hands the new value to the view model after this event, so the count is
        /// worked out once it has.
        /// </summary>
        private void OnTestValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            Dispatcher.BeginInvoke(new Action(() => (DataContext as MainWindowViewModel)?.UpdateMeasurementCountText()));
        }
    }
}

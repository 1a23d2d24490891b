/*
 * Code-behind for a child window for choosing tests. Its view model receives the window and the
 * main view model.
 */
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using EvsaRio.WPF.ViewModels;

namespace EvsaRio.WPF.ChildWindows
{
    public partial class TestSelectionChildWindow : ChildWindow
    {
        public TestSelectionChildWindow(MainWindowViewModel model)
        {
            InitializeComponent();
            DataContext = new TestSelectionChildWindowViewModel(this, model);
        }

        /// <summary>
        /// Each item click asks the view model to re-read which tests are checked.
        /// </summary>
        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            ((TestSelectionChildWindowViewModel)DataContext).OnSelectedTestsCheckChanged();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

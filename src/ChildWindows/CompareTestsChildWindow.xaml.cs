/*
 * Code-behind for a child window that compares saved tests. Its view model receives the window,
 * the main view model and the files, and the close button closes it.
 */
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.SimpleChildWindow;
using EvsaRio.SDK.Data;
using EvsaRio.WPF.ViewModels;

namespace EvsaRio.WPF.ChildWindows
{
    public partial class CompareTestsChildWindow : ChildWindow
    {
        public CompareTestsChildWindow(MainWindowViewModel model, IList<DaedalosFile> files)
        {
            InitializeComponent();
            DataContext = new CompareTestsChildWindowViewModel(this, model, files);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

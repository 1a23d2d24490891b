/*
 * Builds the page's view model from the main window, the page itself and the loaded file, then
 * sets it as the DataContext.
 */
using System.Windows.Controls;
using EvsaRio.SDK.Data;
using EvsaRio.WPF.ViewModels;

namespace EvsaRio.WPF.Pages
{
    public partial class TestPage : UserControl
    {
        public TestPageViewModel Model { get; set; }

        public TestPage(MainWindow window, DaedalosFile file)
        {
            InitializeComponent();
            Model = new TestPageViewModel(window, this, file);
            DataContext = Model;
        }
    }
}

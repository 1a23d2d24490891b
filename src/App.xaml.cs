using System.Windows;

namespace EvsaRio.WPF
{
    public partial class App : Application
    {
    }
}

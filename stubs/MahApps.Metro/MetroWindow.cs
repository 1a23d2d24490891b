// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}

// Stand-in for MahApps.Metro.SimpleChildWindow: a child window is shown in a plain window owned
// by the main window, modal when IsModal.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public bool IsModal { get; set; }

        public void Close()
        {
            Window.GetWindow(this)?.Close();
        }
    }

    public static class ChildWindowManager
    {
        public enum OverlayFillBehavior
        {
            WindowContent
        }

        /// <summary>
        /// Completes when the child window closes.
        /// </summary>
        public static Task ShowChildWindowAsync(Window window, ChildWindow child, OverlayFillBehavior overlayFillBehavior)
        {
            var closed = new TaskCompletionSource<bool>();
            var host = new Window { Owner = window, Content = child, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            host.Closed += (s, e) => closed.TrySetResult(true);
            if (child.IsModal)
                host.ShowDialog();
            else
                host.Show();
            return closed.Task;
        }
    }
}

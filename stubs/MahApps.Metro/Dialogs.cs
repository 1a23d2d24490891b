// Stand-in for MahApps.Metro's dialogs: messages shown as message boxes, progress as a plain
// window with a cancel button.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; }
    }

    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            // MessageBox.Show blocks until answered and returns an already finished task, whereas
            // MahApps shows an overlay inside the window and completes later; settings are ignored
            // here.
            var result = MessageBox.Show(window, message, title, buttons);
            return Task.FromResult(result == MessageBoxResult.Cancel ? MessageDialogResult.Negative : MessageDialogResult.Affirmative);
        }

        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            var controller = new ProgressDialogController(window, title, message);
            controller.SetCancelable(isCancelable);
            return Task.FromResult(controller);
        }
    }

    public class ProgressDialogController
    {
        private readonly Window _dialog;
        private readonly TextBlock _message = new TextBlock { Margin = new Thickness(0, 0, 0, 8) };
        private readonly ProgressBar _progress = new ProgressBar { Height = 12 };
        private readonly Button _cancel = new Button { Content = "Cancel", Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };

        private bool _closing;

        public bool IsCanceled { get; private set; }

        internal ProgressDialogController(Window owner, string title, string message)
        {
            _message.Text = message;
            _cancel.Click += (s, e) => { IsCanceled = true; _cancel.IsEnabled = false; };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(_message);
            panel.Children.Add(_progress);
            panel.Children.Add(_cancel);
            // A separate owned window stands in for MahApps' in-window overlay, and this
            // controller lacks SetProgress and other members that MahApps provides.
            _dialog = new Window { Title = title, Owner = owner, Content = panel, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize };
            // As with a dialog inside the window, only the program closes it.
            _dialog.Closing += (s, e) => e.Cancel = !_closing;
            _dialog.Show();
        }

        public void SetMessage(string message) => _message.Text = message;

        public void SetIndeterminate() => _progress.IsIndeterminate = true;

        public void SetCancelable(bool value) => _cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed;

        public Task CloseAsync()
        {
            _closing = true;
            _dialog.Close();
            return Task.CompletedTask;
        }
    }
}

using System.ComponentModel;

namespace EvsaRio.WPF.Common
{
    /// <summary>
    /// Where a tab's test came from: a test just run (not saved yet) or a file.
    /// </summary>
    public enum TabContentType
    {
        New,
        Open
    }

    /// <summary>
    /// One tab of the main window: its header and its page.
    /// </summary>
    public class TabContent : INotifyPropertyChanged
    {
        private string _header;

        public TabContent(TabContentType type, string header, object content)
        {
            Type = type;
            _header = header;
            Content = content;
        }

        public TabContentType Type { get; set; }

        public object Content { get; }

        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Header)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

// Stand-in for Dragablz: a plain tab control whose tabs close through CloseItemCommand, asking
// ClosingItemCallback first.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dragablz
{
    public delegate void ItemActionCallback(ItemActionCallbackArgs<TabablzControl> args);

    public class ItemActionCallbackArgs<TOwner> where TOwner : FrameworkElement
    {
        /// <summary>
        /// These args carry only the item; Dragablz's also give the window and the owning control.
        /// </summary>
        public ItemActionCallbackArgs(DragablzItem dragablzItem)
        {
            DragablzItem = dragablzItem;
        }

        public DragablzItem DragablzItem { get; }
        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            IsCancelled = true;
        }
    }

    public class DragablzItem : TabItem
    {
    }

    /// <summary>
    /// Dragablz's control lets tabs be dragged, reordered and torn out into new windows; this stub
    /// only shows tabs and closes them.
    /// </summary>
    public class TabablzControl : TabControl
    {
        public static readonly RoutedCommand CloseItemCommand = new RoutedCommand("CloseItem", typeof(TabablzControl));

        public static readonly DependencyProperty ClosingItemCallbackProperty = DependencyProperty.Register("ClosingItemCallback",
            typeof(ItemActionCallback), typeof(TabablzControl));

        public TabablzControl()
        {
            CommandBindings.Add(new CommandBinding(CloseItemCommand, (s, e) => CloseItem(e.OriginalSource as DependencyObject)));
        }

        public ItemActionCallback ClosingItemCallback
        {
            get => (ItemActionCallback)GetValue(ClosingItemCallbackProperty);
            set => SetValue(ClosingItemCallbackProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

        private void CloseItem(DependencyObject source)
        {
            while (source != null && !(source is DragablzItem))
                source = VisualTreeHelper.GetParent(source);
            if (!(source is DragablzItem container))
                return;

            var args = new ItemActionCallbackArgs<TabablzControl>(container);
            ClosingItemCallback?.Invoke(args);
            if (args.IsCancelled)
                return;
            var item = ItemContainerGenerator.ItemFromContainer(container);
            if (ItemsSource is IList list)
                list.Remove(item);
            else
                Items.Remove(item);
        }
    }
}

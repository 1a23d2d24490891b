// Stand-in for the Extended WPF Toolkit's ExpandableObservableCollection (not served here): an
// ObservableCollection that describes one property per item, named by the item's ToString, so a
// property grid lists each item as its own entry.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Extended.Wpf.Toolkit.PropertyGrid.Collection
{
    [TypeDescriptionProvider(typeof(ItemsDescriptionProvider))]
    public class ExpandableObservableCollection<T> : ObservableCollection<T>
    {
    }

    internal class ItemsDescriptionProvider : TypeDescriptionProvider
    {
        public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance) => new ItemsDescriptor(instance as System.Collections.IList);

        private class ItemsDescriptor : CustomTypeDescriptor
        {
            private readonly System.Collections.IList _items;

            public ItemsDescriptor(System.Collections.IList items)
            {
                _items = items;
            }

            public override PropertyDescriptorCollection GetProperties() =>
                new PropertyDescriptorCollection((_items ?? new object[0]).Cast<object>().Select((item, i) => (PropertyDescriptor)new ItemDescriptor(_items, i)).ToArray());

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) => GetProperties();
        }

        private class ItemDescriptor : PropertyDescriptor
        {
            private readonly System.Collections.IList _items;
            private readonly int _index;

            public ItemDescriptor(System.Collections.IList items, int index) : base(items[index]?.ToString() ?? "#" + index, null)
            {
                _items = items;
                _index = index;
            }

            public override Type ComponentType => _items.GetType();
            public override bool IsReadOnly => true;
            public override Type PropertyType => _items[_index]?.GetType() ?? typeof(object);
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => _items[_index];
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}

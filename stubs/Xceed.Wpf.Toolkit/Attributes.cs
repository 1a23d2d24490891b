// Stand-in for the Extended WPF Toolkit's property grid attributes (not served here).
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; }
        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class ExpandableObjectAttribute : Attribute
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    using System.Windows;

    /// <summary>
    /// Gives the element that shows and edits a property's value.
    /// </summary>
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}

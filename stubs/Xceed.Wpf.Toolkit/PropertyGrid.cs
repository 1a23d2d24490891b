// Stand-in for the Extended WPF Toolkit's PropertyGrid (not served here): it lists the selected
// object's browsable properties by category and order, with their display names and values, and
// opens expandable values into their own properties.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// The property that an editor is asked for.
    /// </summary>
    public class PropertyItem
    {
    }

    public class PropertyGrid : UserControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Build(e.NewValue)));

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        private void Build(object selected)
        {
            var panel = new StackPanel();
            Content = new ScrollViewer { Content = panel };
            if (selected == null)
                return;

            var categoryOrder = selected.GetType().GetCustomAttributes(typeof(CategoryOrderAttribute), true)
                .Cast<CategoryOrderAttribute>().ToDictionary(a => a.Name, a => a.Order);
            var categories = Browsable(selected).GroupBy(p => p.Category)
                .OrderBy(g => categoryOrder.TryGetValue(g.Key, out var order) ? order : int.MaxValue);
            foreach (var category in categories)
            {
                var rows = new StackPanel();
                AddRows(rows, selected, category);
                panel.Children.Add(new Expander { Header = category.Key, IsExpanded = true, Content = rows });
            }
        }

        private static IOrderedEnumerable<PropertyDescriptor> Browsable(object component) =>
            TypeDescriptor.GetProperties(component).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable)
                .OrderBy(p => (p.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? 0);

        private static void AddRows(Panel rows, object component, System.Collections.Generic.IEnumerable<PropertyDescriptor> properties)
        {
            foreach (var property in properties)
            {
                var value = property.GetValue(component);
                var row = new DockPanel { Margin = new Thickness(2) };
                row.Children.Add(new TextBlock { Text = property.DisplayName, Width = 220, ToolTip = property.Description });
                row.Children.Add(Editor(property, value));

                var expandable = property.Attributes[typeof(ExpandableObjectAttribute)] != null
                                 || property.Converter is ExpandableObjectConverter
                                 || (value != null && TypeDescriptor.GetAttributes(value)[typeof(ExpandableObjectAttribute)] != null);
                if (!expandable || value == null)
                {
                    rows.Children.Add(row);
                    continue;
                }

                var nested = new StackPanel { Margin = new Thickness(16, 0, 0, 0) };
                var expander = new Expander { Header = row, Content = nested };
                expander.Expanded += (s, e) =>
                {
                    if (nested.Children.Count == 0)
                        AddRows(nested, value, Browsable(value));
                    e.Handled = true;
                };
                rows.Children.Add(expander);
            }
        }

        private static FrameworkElement Editor(PropertyDescriptor property, object value)
        {
            var editorType = property.Attributes[typeof(EditorAttribute)] is EditorAttribute editor ? Type.GetType(editor.EditorTypeName) : null;
            if (editorType != null && typeof(ITypeEditor).IsAssignableFrom(editorType))
                return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(new PropertyItem());
            // This stub shows every value as read-only text, whereas the toolkit's grid gives
            // writable properties an editing control.
            return new TextBlock { Text = value?.ToString() ?? string.Empty, TextWrapping = TextWrapping.Wrap };
        }
    }
}

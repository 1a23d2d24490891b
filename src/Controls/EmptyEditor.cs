using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace EvsaRio.WPF.Controls
{
    /// <summary>
    /// A property grid editor that shows nothing, for a value whose row only opens into its parts.
    /// </summary>
    public class EmptyEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            return new TextBlock();
        }
    }
}

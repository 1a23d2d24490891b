/*
 * Freezable that holds one bindable Data object. Placed in resources, a Freezable picks up the
 * data context, so elements outside the visual tree can bind through it.
 */
using System.Windows;

namespace EvsaRio.WPF.Validation
{
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}

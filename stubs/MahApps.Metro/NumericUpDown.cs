// Stand-in for MahApps.Metro's NumericUpDown: a text box with up and down buttons that keep the
// value within Minimum and Maximum and step it by Interval.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A UserControl with fixed content, unlike MahApps' templated control, and without its
    /// StringFormat and HasDecimals properties.
    /// </summary>
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MinValue, OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MaxValue, OnLimitChanged));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(1d));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        private readonly TextBox _text = new TextBox { MinWidth = 60, VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "+", Width = 22 };
            var down = new RepeatButton { Content = "-", Width = 22 };
            up.Click += (s, e) => Value = (Value ?? 0) + Interval;
            down.Click += (s, e) => Value = (Value ?? 0) - Interval;
            _text.LostFocus += (s, e) => Commit();
            _text.KeyDown += (s, e) => { if (e.Key == Key.Enter) Commit(); };
            var panel = new DockPanel();
            DockPanel.SetDock(up, Dock.Right);
            DockPanel.SetDock(down, Dock.Right);
            panel.Children.Add(up);
            panel.Children.Add(down);
            panel.Children.Add(_text);
            Content = panel;
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        private void Commit()
        {
            if (double.TryParse(_text.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var value))
                Value = value;
            else
                _text.Text = Convert.ToString(Value, CultureInfo.CurrentCulture);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            return value == null ? null : (object)Math.Max(control.Minimum, Math.Min(control.Maximum, (double)value));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control._text.Text = Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }
    }
}

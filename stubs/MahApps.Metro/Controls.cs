// Stand-in for the MahApps.Metro package (not served by the registry): the three controls the
// app's XAML uses, with the properties it sets, in the package's XML and CLR namespaces. Their
// looks are plain templates in Themes/Generic.xaml.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A number box with up and down buttons; Value stays within Minimum and Maximum.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericUpDown)d).ShowValue(), CoerceToRange));

        private TextBox _textBox;

        static NumericUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDown), new FrameworkPropertyMetadata(typeof(NumericUpDown)));
        }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_textBox != null) _textBox.LostFocus -= TextBox_LostFocus;
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_textBox != null) _textBox.LostFocus += TextBox_LostFocus;
            if (GetTemplateChild("PART_Up") is ButtonBase up) up.Click += (s, e) => Value = (Value ?? 0) + 1;
            if (GetTemplateChild("PART_Down") is ButtonBase down) down.Click += (s, e) => Value = (Value ?? 0) - 1;
            ShowValue();
        }

        private static object CoerceToRange(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            if (!(value is double number)) return value;
            return Math.Max(control.Minimum, Math.Min(control.Maximum, number));
        }

        // Text that is no number puts the shown value back.
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number)) Value = number;
            ShowValue();
        }

        private void ShowValue()
        {
            if (_textBox != null) _textBox.Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }

    /// <summary>
    /// Shows its content with a small badge at the top right while Badge is set.
    /// </summary>
    public class Badged : ContentControl
    {
        public static readonly DependencyProperty BadgeProperty = DependencyProperty.Register(nameof(Badge), typeof(object), typeof(Badged));
        public static readonly DependencyProperty BadgeBackgroundProperty = DependencyProperty.Register(nameof(BadgeBackground), typeof(Brush), typeof(Badged),
            new PropertyMetadata(Brushes.Red));

        static Badged()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Badged), new FrameworkPropertyMetadata(typeof(Badged)));
        }

        public object Badge { get => GetValue(BadgeProperty); set => SetValue(BadgeProperty, value); }
        public Brush BadgeBackground { get => (Brush)GetValue(BadgeBackgroundProperty); set => SetValue(BadgeBackgroundProperty, value); }
    }

    /// <summary>
    /// A progress bar as WPF draws it.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    // MasterControlUserControl imports this namespace but takes no type from it; a namespace
    // exists only while it holds a type.
    internal static class DialogsNamespace
    {
    }
}

/*
 * Stands in for the AsNum.XFControls package: Border (a content view with rounded corners and a
 * stroke), its CornerRadiusConverter, CircleBox (a round content view) and the ISelectable item
 * contract. Without renderers on the desktop they are layout containers that hold their settings.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public class Border : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(Border), default(CornerRadius));

        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(Border), Color.Default);

        public static readonly BindableProperty StrokeThicknessProperty =
            BindableProperty.Create(nameof(StrokeThickness), typeof(Thickness), typeof(Border), default(Thickness));

        public static readonly BindableProperty IsClippedToBorderProperty =
            BindableProperty.Create(nameof(IsClippedToBorder), typeof(bool), typeof(Border), false);

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public Color Stroke
        {
            get => (Color)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public Thickness StrokeThickness
        {
            get => (Thickness)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public bool IsClippedToBorder
        {
            get => (bool)GetValue(IsClippedToBorderProperty);
            set => SetValue(IsClippedToBorderProperty, value);
        }
    }

    /// <summary>
    /// Turns text such as "15" or "5,5,0,0" into the corner radius Border takes.
    /// </summary>
    public class CornerRadiusConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return new CornerRadiusTypeConverter().ConvertFromInvariantString(value);
        }
    }

    public class CircleBox : ContentView
    {
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleBox), 0d);

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
    }

    public interface ISelectable
    {
        bool IsSelected { get; set; }
        ICommand SelectedCommand { get; set; }
        ICommand UnSelectedCommand { get; set; }
    }
}

/*
 * A button drawn on a rounded background; the Android CurvedCornersLabelRenderer reads both
 * properties.
 */
using Xamarin.Forms;

namespace ObreRel.UiCustom
{
    public class CurvedCornersLabel : Button
    {
        public static readonly BindableProperty CurvedBackgroundColorProperty =
            BindableProperty.Create(nameof(CurvedBackgroundColor), typeof(Color), typeof(CurvedCornersLabel), Color.Default);

        public static readonly BindableProperty CurvedCornerRadiusProperty =
            BindableProperty.Create(nameof(CurvedCornerRadius), typeof(double), typeof(CurvedCornersLabel), 0d);

        public Color CurvedBackgroundColor
        {
            get { return (Color)GetValue(CurvedBackgroundColorProperty); }
            set { SetValue(CurvedBackgroundColorProperty, value); }
        }

        public double CurvedCornerRadius
        {
            get { return (double)GetValue(CurvedCornerRadiusProperty); }
            set { SetValue(CurvedCornerRadiusProperty, value); }
        }
    }
}

/*
 * Gives the button behind a CurvedCornersLabel a rounded rectangle background filled with
 * CurvedBackgroundColor, with its corner radius converted from dp to pixels.
 */
using System;
using ObreRel;
using ObreRel.Droid.Renderer;
using ObreRel.UiCustom;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Graphics.Drawables;
using Android.Content;
using Android.Util;


[assembly: ExportRenderer(typeof(CurvedCornersLabel), typeof(CurvedCornersLabelRenderer))]
namespace ObreRel.Droid.Renderer
{
    public class CurvedCornersLabelRenderer : ButtonRenderer
    {
        GradientDrawable _gradientBackground;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            var view = (CurvedCornersLabel)Element;

            if (view == null)
            {
                return;
            }
            
            _gradientBackground = new GradientDrawable();
            _gradientBackground.SetShape(ShapeType.Rectangle);
            _gradientBackground.SetColor(view.CurvedBackgroundColor.ToAndroid());
            // The stroke uses the fill colour, so it does not show as a separate edge; its width
            // is 20 raw pixels, not dp.
            _gradientBackground.SetStroke(20, view.CurvedBackgroundColor.ToAndroid());

            _gradientBackground.SetCornerRadius(DpToPixels(
                Context, Convert.ToSingle(view.CurvedCornerRadius)));

            Control.SetBackground(_gradientBackground);
        }
        /// <summary>
        /// Scales by the screen density; for example, 8 dp at density 2.0 gives 16 pixels.
        /// </summary>
        public static float DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}

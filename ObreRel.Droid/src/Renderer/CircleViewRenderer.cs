/*
 * Clips a CircleView's box drawing to a rounded rectangle. OnElementChanged converts CornerRadius
 * from dp to pixels, OnSizeChanged builds the clip path from the view size and that radius, and
 * Draw clips the canvas to the path before the base drawing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Graphics;
using ObreRel.Droid.Renderer;
using ObreRel.UiCustom;

[assembly: ExportRenderer(typeof(CircleView), typeof(CircleViewRenderer))]
namespace ObreRel.Droid.Renderer
{
    public class CircleViewRenderer : BoxRenderer
    {
        private float _cornerRadius;
        private RectF _bounds;
        private Path _path;

        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);

            if (Element == null)
            {
                return;
            }

            var boxview = (CircleView)Element;

            // For example, CornerRadius 10 on a density-3 screen gives 30 pixels.
            _cornerRadius =
                Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip,
                                      (float)boxview.CornerRadius,
                                      Context.Resources.DisplayMetrics);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            // The bounds are replaced when the width or the height changes.
            if (w != oldw || h != oldh)
            {
                _bounds = new RectF(0, 0, w, h);
            }

            // The path is rebuilt on every size change, using the bounds kept from the latest
            // change.
            _path = new Path();
            _path.Reset();
            _path.AddRoundRect(_bounds, _cornerRadius, _cornerRadius, Path.Direction.Cw);
            _path.Close();
        }

        public override void Draw(Canvas canvas)
        {
            // Save and Restore keep the clip from reaching drawing that comes after this view.
            canvas.Save();
            canvas.ClipPath(_path);
            base.Draw(canvas);
            canvas.Restore();
        }
    }
}

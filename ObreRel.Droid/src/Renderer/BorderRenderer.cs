/*
 * Draws a Border element as an Android background and can clip its children to a rounded
 * rectangle. Each time the element is attached or any property changes, UpdateBackground rebuilds
 * the background drawable and the view padding from the stroke, colour, corner radius and padding.
 * When IsClippedToBorder is set, SetClipPath reads the padding that UpdateBackground last applied,
 * so clipping follows the latest update.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ObreRel.UiCustom;
using System.ComponentModel;
using ObreRel.Droid.Renderer;
using ObreRel;
using Android.Views;
using System.Linq;

[assembly: ExportRenderer(typeof(Border), typeof(BorderRenderer))]
namespace ObreRel.Droid.Renderer
{
  public class BorderRenderer : VisualElementRenderer<Border>
  {
    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
      // Every property change rebuilds the drawable and padding, not only changes to the border's
      // own properties.
      BorderRendererVisual.UpdateBackground(Element, ViewGroup);
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Border> e)
    {
      base.OnElementChanged(e);
      BorderRendererVisual.UpdateBackground(Element, ViewGroup);
    }

    protected override void DispatchDraw(Android.Graphics.Canvas canvas)
    {
      if (Element.IsClippedToBorder)
      {
        // The save is paired with Restore after the children draw, so the clip applies to them
        // only and not to later drawing on the same canvas.
        canvas.Save(Android.Graphics.SaveFlags.Clip);
        BorderRendererVisual.SetClipPath(this, canvas);
        base.DispatchDraw(canvas);
        canvas.Restore();
      }
      else
        base.DispatchDraw(canvas);
    }
  }
  public static class BorderRendererVisual
  {
    public static void UpdateBackground(Border border, Android.Views.View view)
    {
      var thickness = border.StrokeThickness;

      var context = view.Context;

      GradientDrawable gdBorder = null;
      // The stroke layer is built only when some side has thickness; with all four sides at zero,
      // the view gets just the plain rounded fill.
      if (thickness.HorizontalThickness + thickness.VerticalThickness > 0)
      {
        gdBorder = new GradientDrawable();
        gdBorder.SetColor(border.BackgroundColor.ToAndroid());
        gdBorder.SetStroke((int)context.ToPixels(thickness.ThickestSide()), border.Stroke.ToAndroid());
        gdBorder.SetCornerRadius((float)border.CornerRadius);
      }

      var gdBackground = new GradientDrawable();
      gdBackground.SetColor(border.BackgroundColor.ToAndroid());
      gdBackground.SetCornerRadius((float)border.CornerRadius);

      if (gdBorder != null)
      {
        // The lower layer strokes every side at the thickest width, and the fill layer above it is
        // inset by each side's own thickness, so only the uncovered part of the stroke shows.
        // Example: Left 2 and the other sides 0 give a 2 dp stroke all round, but the fill hides
        // it except for a 2 dp strip on the left.
        var layerDrawable = new LayerDrawable(new Drawable[] { gdBorder, gdBackground });
        layerDrawable.SetLayerInset(1, (int)context.ToPixels(thickness.Left), (int)context.ToPixels(thickness.Top), (int)context.ToPixels(thickness.Right), (int)context.ToPixels(thickness.Bottom));
        view.SetBackgroundDrawable(layerDrawable);
      }
      else
        view.SetBackgroundDrawable(gdBackground);

      // Stroke thickness is added to Padding so that content starts inside the border; SetClipPath
      // later reads these values.
      view.SetPadding(
        (int)context.ToPixels(thickness.Left + border.Padding.Left),
        (int)context.ToPixels(thickness.Top + border.Padding.Top),
        (int)context.ToPixels(thickness.Right + border.Padding.Right),
        (int)context.ToPixels(thickness.Bottom + border.Padding.Bottom)
      );
    }

    /// <summary>
    /// Largest of the four sides; for example, (1, 3, 2, 0) gives 3.
    /// </summary>
    static double ThickestSide(this Thickness t) => new[] { t.Left, t.Top, t.Right, t.Bottom }.Max();

    public static void SetClipPath(this BorderRenderer br, Canvas canvas)
    {
      var p = new Path();
      // The radius is reduced by the thickest Padding side in pixels; for example, CornerRadius 20
      // with Padding 5 on a density-2 screen gives 20 - 10 = 10.
      var r = (float)br.Element.CornerRadius - Xamarin.Forms.Platform.Android.ContextExtensions.ToPixels(br.Context, br.Element.Padding.ThickestSide());
      var w = br.Width;
      var h = br.Height;
      p.AddRoundRect(
        new RectF(br.ViewGroup.PaddingLeft, br.ViewGroup.PaddingTop, w - br.ViewGroup.PaddingRight, h - br.ViewGroup.PaddingBottom),
        r, r, Path.Direction.Cw
      );

      canvas.ClipPath(p);
    }
  }

}

using Xamarin.Forms.Platform.Android;
using ObreRel.Droid.Renderer;
using Xamarin.Forms;
using ObreRel.UiCustom;
using Android.Text.Util;


[assembly: ExportRenderer(typeof(HyperlinkLabel), typeof(HyperlinkLabelRenderer))]
namespace ObreRel.Droid.Renderer
{
    /// <summary>
    /// Exported for HyperlinkLabel, so any URL, email, phone number or address in its text becomes
    /// clickable.
    /// </summary>
    public class HyperlinkLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            Linkify.AddLinks(Control, MatchOptions.All);
        }
    }
}

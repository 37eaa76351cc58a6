using Xamarin.Forms.Platform.Android;
using ObreRel.Droid.Renderer;
using Xamarin.Forms;
using Android.Text.Util;


[assembly: ExportRenderer(typeof(Label), typeof(HyperlinkLabelRenderer))]
namespace ObreRel.Droid.Renderer
{
    /// <summary>
    /// Exported for every Label, so any URL, email, phone number or address in label text becomes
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

using Xamarin.Forms.Platform.Android;
using ObreRel.Droid.Renderer;
using Xamarin.Forms;
using ObreRel.UiCustom;
using Android.Text.Util;
using System.ComponentModel;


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

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // New text replaces the links, so they are added again.
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                Linkify.AddLinks(Control, MatchOptions.All);
            }
        }
    }
}

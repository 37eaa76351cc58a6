using Android.Content;
using Android.Graphics.Drawables;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ObreRel.Droid.Renderer;
using ObreRel.UiCustom;

using Android.Views;
using Android.Graphics;
using Android.Widget;
using Android.Content.Res;
using Android.Text;

[assembly: ExportRenderer(typeof(CustomEditorText), typeof(CustomEntryTextDroid))]
namespace ObreRel.Droid.Renderer
{
  /// <summary>
  /// Exported for CustomEditorText, so those editors lose their underline and get black hint
  /// text.
  /// </summary>
  public class CustomEntryTextDroid : EditorRenderer
  {
    protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
    {
      base.OnElementChanged(e);

      if (Control != null)
      {
        // Remove line from Entry control - "adjusting" background
        GradientDrawable gd = new GradientDrawable();
        gd.SetColor(Android.Graphics.Color.Transparent);
        Control.SetBackgroundDrawable(gd);

        // Setting only the raw input type keeps the key listener; it starts from the editor's own
        // type (its keyboard) and keeps the multi-line flag, so the keyboard offers a newline.
        Control.SetRawInputType(Control.InputType | InputTypes.TextFlagMultiLine);
        
        // Hint color mostly used for control without BackgroundColor property - like Entry (or if you want different colors)
        Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black));
        
      }
    }
  }
}

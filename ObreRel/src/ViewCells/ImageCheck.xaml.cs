/*
 * A Grid control that shows an image and a labelled check. It exposes two bindable properties,
 * Source and Text, which the constructor copies into the check and img elements created by
 * InitializeComponent.
 */
using Xamarin.Forms;using ObreRel.UiCustom;
using Xamarin.Forms.Xaml;

namespace ObreRel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageCheck : Grid
    {
        public ImageCheck ()
        {
            // InitializeComponent must run first because it creates check and img. The copies
            // below are taken only once, at construction.
            InitializeComponent ();
            check.Text = this.Text;
            img.Source = Source;
            
        }
        /// <summary>
        /// Registered under the property name "Source", which XAML bindings and setters use. The
        /// default value is null.
        /// </summary>
        public static readonly BindableProperty ImageSourcee= BindableProperty.Create("Source", typeof(ImageSource), typeof(ImageCheck));
        public ImageSource Source
        {
            get { return (ImageSource)base.GetValue(ImageSourcee); }
            set { base.SetValue(ImageSourcee, value); }
        }
        public static readonly BindableProperty lableText = BindableProperty.Create("Text", typeof(string), typeof(ImageCheck));
        public string Text
        {
            get { return (string)base.GetValue(lableText); }
            set { base.SetValue(lableText, value); }
        }
    }
}

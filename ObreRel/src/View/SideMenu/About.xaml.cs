/*
 * Sets up the About page by loading its markup, then applying a background image, a translated
 * title, and a black, vertically filling view as the page content.
 */
using System.Runtime.CompilerServices;
using ObreRel.Helpers;
using ObreRel.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();

			this.BackgroundImage = "pattern.jpg";
            // The title is looked up by the key About.
            Title = TranslateExtension.GetValueFromKey("About");

            view.BackgroundColor = Color.Black;
            view.VerticalOptions = LayoutOptions.FillAndExpand;

            Content = view;


        }


    }
}

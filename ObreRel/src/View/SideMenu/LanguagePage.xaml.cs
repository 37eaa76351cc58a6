/*
 * Switches the interface culture between English and Arabic when a button is tapped. Each handler
 * sets the Multilingual plugin's culture, writes the same code to the shared user object, points
 * AppResources at that culture, and then replaces the application's main page with a new RootPage.
 * The user object is fetched once in the constructor, so the handlers rely on it being set. The
 * page also exposes fixed data for flip, marquee and tab controls, plus handlers that push another
 * copy of this page, open a local video or open an online PDF.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows.Input;
using ObreRel.Controls;
using Plugin.Multilingual;
using ObreRel.Helper;
using ObreRel.SQLite;
using ObreRel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Application;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePage : ContentPage
    {
        /// <summary>
        /// Shared user record from Utilities; both language handlers set its Language.
        /// </summary>
        SQlLiteMobileUser sqluser;
        public class FlipItem
        {
            public string Desc { get; set; }
            public string Img { get; set; }
        }

        /// <summary>
        /// Getter-only property, so bindings always see this same list instance.
        /// </summary>
        public IEnumerable<FlipItem> FlipSource { get; } = new List<FlipItem> {
            new FlipItem{Desc="rrrrrr",Img="home.png"},
            new FlipItem{Desc="2017国考人数达133.8万 近历史最高值",Img="gallery.png"}
            };
        public IEnumerable<string> MarqueeSource { get; } = new List<string> { "1", "2", "3" };

        /// <summary>
        /// Three tab entries with only Glyph and Title set; IsSelected stays false and both
        /// commands stay null.
        /// </summary>
        public IEnumerable<TabViewItem> TabViewSource { get; } = new List<TabViewItem> {
           new TabViewItem{ Glyph='\ue65e', Title="1"},
           new TabViewItem{ Glyph='\ue61a', Title="2"},
           new TabViewItem{ Glyph='\ue64b', Title="3"},
            };	

        public LanguagePage()
        {
            InitializeComponent();
            sqluser = Utilities.SQlLiteMobileUser;
        }


        private async void EN_Tapped1(object sender, EventArgs e)
        {
            // This must come before the AppResources line, which reads the culture back from the
            // plugin.
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("en");
            CrossMultilingual.Current.GetCultureInfo("en");
            sqluser.Language = "en";
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            // Swapping MainPage last means RootPage is built after AppResources.Culture has
            // changed.
            Application.Current.MainPage = new RootPage();
        }

        private void AR_Tapped(object sender, EventArgs e)
        {

            // A region-specific Arabic culture, unlike the neutral "en" used for English.
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("ar-AE");
            CrossMultilingual.Current.GetCultureInfo("ar-AE");
            sqluser.Language = "ar-AE";
            AppResources.Culture = CrossMultilingual.Current.CurrentCultureInfo;
            CultureInfo ci2 = CultureInfo.InvariantCulture;
            var myculture = AppResources.Culture.OptionalCalendars;

            Current.MainPage = new RootPage();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            var parent = this.Parent;
            // The as-cast gives null when the parent is not a TransitionNavigationPage, and then
            // nothing is pushed.
            TransitionNavigationPage transitionpage = this.Parent as TransitionNavigationPage;
            if (transitionpage != null)
            {
                transitionpage.TransitionType = Model.TransitionType.SlideFromRight;
                Navigation.PushAsync(new LanguagePage());
            }
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {

        }
        void img_Clicked(object sender, EventArgs e)
        {
            // A fixed external-storage path, opened by whichever IOpenFiles implementation
            // DependencyService resolves.
            DependencyService.Get<IOpenFiles>().OpenAnyfile("/storage/emulated/0/video.mp4");
        }
        void pdf_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://www.axmag.com/download/pdfurl-guide.pdf"));

        }
    }
    /// <summary>
    /// IsSelected is an auto-property, so bindings are notified only when NotifyOfPropertyChange is
    /// called explicitly.
    /// </summary>
    public class TabViewItem : AsNum.XFControls.ISelectable, INotifyPropertyChanged
    {
        public char Glyph { get; set; }
        public bool IsSelected { get; set; }
        public ICommand SelectedCommand { get; set; }
        public string Title { get; set; }
        public ICommand UnSelectedCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Builds a photo page that downloads a JSON feed of image URLs and, for each URL, appends a sized
 * image and a CheckBox (a Forms CheckBox has no text) to the wrap layout. All images share one tap
 * handler, which shows an alert with the tapped image's source and then swaps that image to a
 * local picture. The constructor starts the download without awaiting it, so the page shows before
 * the feed arrives.
 */
using AsNum.XFControls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPhoto : ContentPage
    {
        /// <summary>
        /// Each loop pass overwrites these fields, so they only ever refer to the last image and
        /// checkbox added.
        /// </summary>
        Image image;
        CheckBox checkBox;

        public TestPhoto()
        {
            InitializeComponent();

            // This must come after InitializeComponent, because wrapLayout only exists once the
            // XAML has loaded.
            PopulatePhotosAsync();
        }

        public async void PopulatePhotosAsync()
        {
            // One recognizer serves every image, so the handler uses sender to tell which image
            // was tapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += Image_Tapped;

            ImageList list;
            try
            {
                list = await GetImageListAsync();
            }
            catch (Exception ex)
            {
                // Offline or a failed feed: the page stays empty and says why.
                await DisplayAlert("Task Manager", ex.Message, "OK");
                return;
            }
            foreach (string photo in list.Photos)
            {
                // The size query is 120 on UWP and 240 elsewhere, so a URL ends in
                // "?width=240&height=240&mode=max" on other platforms.
                image = new Image
                {
                    Source = ImageSource.FromUri(new Uri(photo + string.Format("?width={0}&height={0}&mode=max",Device.RuntimePlatform=="UWP"?120:240)))
                };

                // added customcheckbox instead of label to allow user to select... 
                checkBox = new CheckBox();

                wrapLayout.Children.Add(image);
                wrapLayout.Children.Add(checkBox);
                image.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }

        private void Image_Tapped(object sender, EventArgs e)
        {
            // The cast holds because the recognizer is only ever attached to images.
            var tappedImage = (Image)sender;
            ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("thth", tappedImage.Source.ToString(), "tpl");
            tappedImage.Source = "checkedbox.png";
        }
        async System.Threading.Tasks.Task<ImageList> GetImageListAsync()
        {
            const string url = "https://docs.xamarin.com/demo/stock.json";

            using (var httpClient = new HttpClient())
            {
                var json = await httpClient.GetStringAsync(url);
                // The feed's photo array maps onto the Photos field by name.
                return JsonConvert.DeserializeObject<ImageList>(json);
            }
        }
        class ImageList
        {
            public List<string> Photos;
        }
        public class Attatchments
        {
            public int Id { get; set; }
            
            public string Filetype { get; set; }
            public string Photos { get; set; }
        }
    }
}

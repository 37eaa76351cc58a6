/*
 * Shows a picker of packages and loads profile statistics. The constructor wires the back button,
 * sets the title and starts Profile without awaiting it. Profile loads statistics through a
 * ProfileViewModel and preselects the package whose ID matches the static ProfileViewModel.PacID.
 * OnAppearing fetches company register settings from the web service and fills the picker.
 * Choosing a package writes its ID back to PacID, so that value is shared state between these
 * paths. The loading indicator is shown around each async load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.Helper;
using ObreRel.ViewModel;
using ObreRel.Model;
using Newtonsoft.Json;
using System.Threading.Tasks;
using static ObreRel.Model.CompanyRegisterSettings;
using ImageCircle.Forms.Plugin.Abstractions;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticsPage : ContentPage
    {
        public StatisticsPage()
        {
            InitializeComponent();
            
            TapGestureRecognizer tapGestureRecognizer
               = new TapGestureRecognizer();

            // Tapping back pops the modal from the root page's detail navigation, using
            // App.CustomePage when it is not null and otherwise the main page.
            tapGestureRecognizer.Tapped += Back_Tapped;
            back.GestureRecognizers.Add(tapGestureRecognizer);
            title.Text = AppResources.EditCompany;
            Profile();
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.PopModalAsync();
        }
        /// <summary>
        /// Because this is async void and called from the constructor, the caller does not wait for
        /// it, and errors are caught here so the spinner is hidden in both outcomes.
        /// </summary>
        public async void Profile()
        {
            try

            {
                

                loadNotifiy.IsVisible = true;
                loadNotifiy.IsRunning = true;
                // Statistics load only when BindingContext is a ProfileViewModel; otherwise the
                // code goes straight to package selection.
                if (BindingContext is ProfileViewModel vm)
                      await vm.Loadstatistic();
                package.SelectedItem = PackageList.FirstOrDefault(t => t.PackageID ==ProfileViewModel.PacID);

                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;



            }
            catch (Exception ex)
            {
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
            }
        }
        int keypack;
        /// <summary>
        /// Starts empty and is replaced with the server's package list in OnAppearing.
        /// </summary>
        List<Packagee> PackageList = new List<Packagee>();
        private void order_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
        }

        private void package_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected, so an alert is shown and PacID stays
            // unchanged.
            if (package.SelectedIndex != -1)
            {
                keypack = ((Packagee)package.SelectedItem).PackageID;
                // PacID is static, so this choice is the one that Profile preselects.
                ProfileViewModel.PacID = keypack;
            }
            else
                DisplayAlert("Task Manager", "Please select Package", "OK");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = false;

        }

        protected override async void OnAppearing()
        {
            try
            {



                using (MRestService _webServices = new MRestService())
                {
                loadNotifiy.IsVisible = true;
                loadNotifiy.IsRunning = true;

                // Posts with no body; the raw JSON comes back as the result, and the success flag
                // is read from fullresult.
                var result =await _webServices. MakePostRequestByHttpClient("api/Company/GetCompanyRegisterSettings",null, true, true);


                if (_webServices.fullresult.Success)
                {
                    var _CompanyRegister =JsonConvert.DeserializeObject<CompanyRegisterSettings>(result);
                    // The list is reassigned on every appearance, so the picker reloads from the
                    // latest response.
                    PackageList = _CompanyRegister.Package;
                    package.ItemsSource = PackageList;
                    package.ItemDisplayBinding = new Binding("EnglishTitle");                
                    package.SetBinding(Picker.SelectedItemProperty, "PackageID ");
                }
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
                }

            }
            catch (Exception ex)
            {
            }

        }
    }
}

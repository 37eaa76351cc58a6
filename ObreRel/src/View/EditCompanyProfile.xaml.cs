/*
 * Lets the user edit a company profile: the logo, category, country, employee-count band and a
 * daily-report switch. The constructor wires the logo and back taps and starts Profile, which
 * loads saved values through the ProfileViewModel binding context. OnAppearing fetches the country
 * and category lists from the server and fills the employee picker from a fixed table. Profile and
 * OnAppearing run asynchronously and either may finish first, so each selects the saved country
 * and category after its own await. Picker, switch and logo handlers write each choice into static
 * members of ProfileViewModel.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Permissions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCompanyProfile : ContentPage
    {

        /// <summary>
        /// Maps each employee-band label to its band id; it stays null until OnAppearing fills it.
        /// </summary>
        Dictionary<string, int> listOfField = null, listOfNumberOfemployee = null;
        /// <summary>
        /// Both lists start empty rather than null, so the lookups in Profile yield null instead of
        /// throwing when the server lists have not arrived yet.
        /// </summary>
        List<CompanyRegisterSettings.Country> CountriesList = new List<CompanyRegisterSettings.Country>();
        List<CompanyRegisterSettings.Category> CategoryList = new List<CompanyRegisterSettings.Category>();
        string logobase64;
        /// <summary>
        /// The most recently chosen category, country and employee-band ids, mirrored into
        /// ProfileViewModel.
        /// </summary>
        int keycat, keycont, keypack, keyemp;
        bool isAutomatedDailyReport = false;

        public EditCompanyProfile()
        {
            InitializeComponent();

            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += CompanyLogo_Tapped;
            image.GestureRecognizers.Add(gestureRecognizer);

            var gesture = new TapGestureRecognizer();
            gesture.Tapped += Back_Tapped;
            back.GestureRecognizers.Add(gesture);

            title.Text = AppResources.EditCompany;

            // Profile is async void and is not awaited, so the constructor returns before the
            // saved data has loaded.
            Profile();


        }

        /// <summary>
        /// Uses App.CustomePage when it is set, otherwise the main page, and pops this modal from
        /// that RootPage's Detail navigation stack.
        /// </summary>
        private void Back_Tapped(object sender, EventArgs e)
        {
            ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopModalAsync();
        }

        private async void CompanyLogo_Tapped(object sender, EventArgs e)
        {
            try
            {

                

                    string imageBase64 = await Utilities.SelectImage();
                    
                    // A null result leaves the current logo and the stored base64 unchanged.
                    if (imageBase64 != null)
                    {

                        logobase64 = imageBase64;
                        // Stored in the static view-model field so the logo travels with the rest
                        // of the profile.
                        ProfileViewModel.comppic = logobase64;
                        image.Source = Utilities.ConvertToImageSource(logobase64);

                    }

                


            }
            catch (Exception ex)
            {
                await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        private void companyFieldPkr_SelectedIndexChanged(object sender, EventArgs e)
        {
            // An index of -1 means nothing is selected; the user is prompted instead of an id
            // being stored.
            if (companyFieldPkr.SelectedIndex != -1)
            {
                
                keycat = ((CompanyRegisterSettings.Category)companyFieldPkr.SelectedItem).Id;
                ProfileViewModel.CatID = keycat;
            }
            else
                DisplayAlert("Task Manager", "Please select Category", "OK");

        }

        private void country_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (country.SelectedIndex != -1)
            {
                keycont = ((CompanyRegisterSettings.Country)country.SelectedItem).Id;

                ProfileViewModel.ContID = keycont;
            }
            else
                DisplayAlert("Task Manager", "Please select Country", "OK");

        }

        private void NumberOfEmployeePkr_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected label is used as the key for its band id; for example, index 2 is "From
            // 11 to 20", which gives 3. The lookup depends on OnAppearing having filled the
            // dictionary.
            keyemp = listOfNumberOfemployee[NumberOfEmployeePkr.Items[NumberOfEmployeePkr.SelectedIndex]];
            ProfileViewModel.NoEmp = keyemp;
        }

        protected override async void OnAppearing()
        {
            try
            {
                // The REST client is disposed when the block ends, including when the request
                // throws.
                using (MRestService client = new MRestService())
                {
                    loadNotifiy.IsVisible = true;
                    loadNotifiy.IsRunning = true;
                    // The lists load only on the first appearance; when the page appears again the
                    // request is skipped.
                    if (companyFieldPkr.Items.Count ==0)
                    {
                        listOfField = new Dictionary<string, int>();
                        string results = await client.MakePostRequestByHttpClient("api/Company/GetCompanyRegisterSettings", null, true, true);
                        // The body is parsed only when the client reports success; otherwise the
                        // pickers stay empty.
                        if (client.fullresult.Success)
                        {
                            var oResponse = JsonConvert.DeserializeObject<CompanyRegisterSettings>(results);


                            CountriesList = oResponse.Countries;
                            CategoryList = oResponse.Categories;


                            companyFieldPkr.ItemsSource = oResponse.Categories;
                            companyFieldPkr.ItemDisplayBinding = new Binding("EnName");
                            companyFieldPkr.SetBinding(Picker.SelectedItemProperty, "Id");

                            country.ItemsSource = oResponse.Countries;
                            country.ItemDisplayBinding = new Binding("EnName");
                            country.SetBinding(Picker.SelectedItemProperty, "Id");
                            // Profile may have loaded first; its saved country and category are
                            // selected now that the lists are here.
                            country.SelectedItem = CountriesList.FirstOrDefault(t => t.Id == ProfileViewModel.ContID);
                            companyFieldPkr.SelectedItem = CategoryList.FirstOrDefault(t => t.Id == ProfileViewModel.CatID);
                            

                        }


                        // This check is nested inside the first-load check, so the employee picker
                        // is also filled only once.
                        if (NumberOfEmployeePkr.Items.Count == 0)
                        {

                            // Band ids run from 1 to 5 in the order they are added, which the
                            // NoEmp - 1 index mapping below relies on.
                            listOfNumberOfemployee = new Dictionary<string, int>()
                        {
                            {"From 1 to 5", 1},
                            {"From 6 to 10", 2},
                            {"From 11 to 20", 3},
                            {"From 21 to 50", 4},
                            {"more than 50 ", 5}
                        };

                            foreach (string item in listOfNumberOfemployee.Keys)
                            {

                                NumberOfEmployeePkr.Items.Add(item);
                            }
                            // For example, a saved NoEmp of 3 selects index 2, "From 11 to 20".
                            // This raises the picker's change handler, which writes the same id
                            // back.
                            NumberOfEmployeePkr.SelectedIndex = ProfileViewModel.NoEmp - 1;

                        }
                    }

                    // The spinner is hidden whether or not the response succeeded; the catch block
                    // hides it on exceptions.
                    loadNotifiy.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                }
            }

            catch (Exception ex)
            {
                loadNotifiy.IsVisible = false;
                loadNotifiy.IsRunning = false;
                await DisplayAlert("Task Manager", ex.Message, "OK");
            }


        }

        /// <summary>
        /// Does nothing unless the binding context is a ProfileViewModel. Exceptions are swallowed,
        /// so a failed load leaves the controls at their defaults.
        /// </summary>
        public async void Profile()
        {
            try
            {

                if (this.BindingContext is ProfileViewModel viewModel)
                {
                    await viewModel.LoadDataAsync();

                    // Setting the switch from the static value can raise Switch_Toggled, which
                    // stores the same value again.
                    daily.IsToggled= ProfileViewModel.IsDailyReport;

                    // Profile is started from the constructor, so these lists may still be empty
                    // here; FirstOrDefault then yields null, and OnAppearing selects them once the
                    // lists arrive.
                    country.SelectedItem = CountriesList.FirstOrDefault(t => t.Id == ProfileViewModel.ContID);
                    
                    companyFieldPkr.SelectedItem = CategoryList.FirstOrDefault(t => t.Id == ProfileViewModel.CatID);
                    // The employee picker lists the bands in order, so band id N stands at
                    // position N - 1.
                    NumberOfEmployeePkr.SelectedIndex = ProfileViewModel.NoEmp - 1;
                }
            }

            catch (Exception)
            {

            }

        }

        private void Statistics_Clicked(object sender, EventArgs e)
        {
            // Opens the statistics page modally on this page's own navigation stack.
            Navigation.PushModalAsync(new StatisticsPage());
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            // The chained assignment gives the page flag and the static view-model flag the same
            // new value.
            ProfileViewModel.IsDailyReport =   isAutomatedDailyReport=e.Value;
        }
    }
}

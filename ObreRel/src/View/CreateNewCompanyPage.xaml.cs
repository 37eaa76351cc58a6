/*
 * Registration page for a new company account. The constructor clears local SQLite data through a
 * platform-specific call, attaches tap handlers to the logo, info and owner images, and fills the
 * owner-picture picker. OnAppearing loads categories, countries and packages from the server into
 * three pickers, plus fixed employee-count ranges. The selection handlers copy the chosen item's
 * id into integer fields that the create button later sends. On submit, the page validates the
 * form, posts it, logs in with the same credentials, and opens the activation page; the image
 * handlers supply the optional base64 logo and owner picture.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.Connectivity;
using AsNum.XFControls;
using static ObreRel.Model.CompanyRegisterSettings;
using Country = ObreRel.Model.CompanyRegisterSettings.Country;
using ObreRel.View.SideMenu;

namespace ObreRel.View {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewCompanyPage : ContentPage {

       /// <summary>
       /// listOfNumberOfemployee maps each employee-range label to the id sent to the server.
       /// OwnerSelection maps the two owner-picture sources to 1 (camera) or 2 (gallery).
       /// listOfField is only ever set to a new empty dictionary.
       /// </summary>
       Dictionary<string, int> listOfField, listOfNumberOfemployee,OwnerSelection;
       /// <summary>
       /// Base64 image strings from the image handlers; each stays null unless an image was picked,
       /// and is sent as is in the create request.
       /// </summary>
       string logobase64, ownerbase64;
        SQlLiteDataSource sql;
        string selectedcat;
        int keycat;

         string selectedcont;
        int keycont;

         string selectedpack;
        int keypack;
        string selectedAttach;
        /// <summary>
        /// key holds the last OwnerSelection value and decides between camera and gallery in
        /// picker_SelectedIndexChanged.
        /// </summary>
        int key,keyemp;
        /// <summary>
        /// Kept in step with the switch by Switch_Toggled; it is false until the switch is toggled.
        /// </summary>
        bool isAutomatedDailyReport;
        /// <summary>
        /// Sets up the page before it is shown. The network data is loaded later in OnAppearing,
        /// not here.
        /// </summary>
        public CreateNewCompanyPage() {
            InitializeComponent();
            this.Title = "Create New Company";
            loadNotifiy.IsVisible = false;
            loadNotifiy.IsRunning = false;
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            // Runtime platform strings are compared exactly, so any platform other than "iOS"
            // takes the Android clearing call.
            if (Device.RuntimePlatform.Equals("iOS"))
                sql.ClearDataiOS();
            else
                sql.ClearDataAdroid();
            // Tap gestures make the plain images act as buttons: the company logo opens the image
            // selector, the info icon opens About, and the owner image opens the source picker.
            TapGestureRecognizer CompanyLogotapped = new TapGestureRecognizer();
            CompanyLogotapped.Tapped += CompanyLogo_Tapped;
            companylogo.GestureRecognizers.Add(CompanyLogotapped);
            TapGestureRecognizer Infotapped = new TapGestureRecognizer();
            Infotapped.Tapped += Info_Tapped;
            info.GestureRecognizers.Add(Infotapped);
            TapGestureRecognizer OwnerLogotapped = new TapGestureRecognizer();
            OwnerLogotapped.Tapped += OwnerLogo_Tapped;
            ownerlogo.GestureRecognizers.Add(OwnerLogotapped);
            OwnerSelection = new Dictionary<string, int>
            {
                {"Camera",1},
                {"Gallery",2}
            };
            // The keys are added in dictionary insertion order, so the picker shows Camera, then
            // Gallery.
            foreach (var item in OwnerSelection.Keys)
                picker.Items.Add(item);
        }
        private void Info_Tapped(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new About());
        }
        /// <summary>
        /// Focusing the hidden picker opens its choice list; the work happens in
        /// picker_SelectedIndexChanged.
        /// </summary>
        private void OwnerLogo_Tapped(object sender, EventArgs e)
        {
            picker.Focus();
        }
        private async void CompanyLogo_Tapped(object sender, EventArgs e) {
            try {
                var imageBase64 = await Utilities.SelectImage();

                // A null result means the selection produced no image, so the previous logo and
                // preview stay unchanged.
                if (imageBase64 != null) {
                    logobase64 = imageBase64;
                    companylogo.Source = Utilities.ConvertToImageSource(logobase64);
                }
            } catch (Exception ex) {
                // Errors are shown on the Detail page of the app's RootPage, so this cast assumes
                // the main page is a RootPage.
                await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }

        }
        /// <summary>
        /// Runs each time the page appears. The category picker's item count is the guard, so the
        /// settings request runs only while that picker is empty.
        /// </summary>
        protected async override void OnAppearing() {
            using (MRestService restService = new MRestService()) {
                try {
                    loadNotifiy.IsVisible = true;
                    loadNotifiy.IsRunning = true;

                    // The employee-range list is filled inside this check, so it is only set up on
                    // a pass where the category picker was still empty.
                    if (companyFieldPkr.Items.Count == 0) {
                        listOfField = new Dictionary<string, int>();

                        // Success is read from restService.fullresult, not from the returned
                        // string; the string is only deserialized when fullresult reports success.
                        string result = await restService.MakePostRequestByHttpClient("api/Company/GetCompanyRegisterSettings", null, true, true);

                        if(restService.fullresult.Success)
                        {
                            var res = (JsonConvert.DeserializeObject<CompanyRegisterSettings>(result));

                            // Each picker shows the English name (or English title for packages)
                            // while SelectedItem stays the whole model object, which the selection
                            // handlers cast to get the id.
                            companyFieldPkr.ItemsSource = res.Categories;
                            companyFieldPkr.ItemDisplayBinding = new Binding("EnName");
                            companyFieldPkr.SetBinding(Picker.SelectedItemProperty, $"Id");

                            country.ItemsSource = res.Countries;
                            country.ItemDisplayBinding = new Binding("EnName");
                            country.SetBinding(Picker.SelectedItemProperty, $"Id");

                            package.ItemsSource = res.Package;
                            package.ItemDisplayBinding = new Binding("EnglishTitle");
                            package.SetBinding(Picker.SelectedItemProperty, $"PackageID ");
                        }
                       if(NumberOfEmployeePkr.Items.Count == 0)
                        {
                            // Label-to-id table. For example, choosing "From 11 to 20" sends
                            // NumberOfEmployeesID 3.
                            listOfNumberOfemployee = new Dictionary<string, int> {
                                 {"From 1 to 5",1 },
                                 {"From 6 to 10",2 },
                                 {"From 11 to 20",3 },
                                 {"From 21 to 50",4 },
                                 {"more than 50 ",5 }
                             };
                            foreach (var item in listOfNumberOfemployee.Keys)
                                NumberOfEmployeePkr.Items.Add(item);

                        }
                    }
                    // The loading indicator is hidden here only on the normal path; the catch
                    // below does nothing.
                    loadNotifiy.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                } catch (Exception ex) {
                }
            }
        }



        /// <summary>
        /// The checks run in order: email format, HR email format, then required fields (the Arabic
        /// company name is optional). Only then does the connection check run, followed by create,
        /// then login.
        /// </summary>
        private async void CreateCompanyBtn_Clicked(object sender,EventArgs e) {
           
            if (!Utilities.ValidateEmail(email.Text)) {
                await this.DisplayAlert("Task Manager", 
                "Please enter correct email formate \n  يرجى إدخال بريدك الإلكتروني بشكل صحيح أولاً ", "ok");
            }
            else if (!Utilities.ValidateEmail(hremail.Text)) {
                await this.DisplayAlert("Task Manager",
               "Please enter correct email formate \n  يرجى إدخال بريدك الإلكتروني بشكل صحيح أولاً ", "ok");
            }
            else if (usernameEntry.Text != null &&
              passwordEntry.Text != null &&
              enCompanyNameEntry.Text != null &&
              ownerEntry.Text != null &&
              hremail.Text != null &&
              email.Text != null &&
              country.SelectedItem!=null&&

              package.SelectedItem!=null&&
              companyFieldPkr.SelectedItem!=null&&
              NumberOfEmployeePkr.SelectedItem!=null)
            {
                // The connectivity check runs before the loading indicator is shown, so an offline
                // submit only shows the alert.
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        using (MRestService restService = new MRestService())
                        {
                            sql = SQlLiteDataSource.SQlLiteDataSourceTon;

                            loadNotifiy.IsVisible = true;
                            loadNotifiy.IsRunning = true;
                            // The employee id is found by reading the selected label back out of
                            // NumberOfEmployeePkr.Items and looking it up in
                            // listOfNumberOfemployee. The category, country and package ids come
                            // from the fields set by the selection handlers, which start at 0.
                            string result = await restService.MakePostRequestByHttpClient("api/Company/CreateCompany", MRestService.SerializeContent(
                                new
                                {
                                    UserName = usernameEntry.Text,
                                    Password = passwordEntry.Text,
                                    ArName = arCompanyNameEntry.Text,
                                    EnName = enCompanyNameEntry.Text, OwnerName = ownerEntry.Text, CategoryID = keycat,
                                    NumberOfEmployeesID = listOfNumberOfemployee[NumberOfEmployeePkr.Items[NumberOfEmployeePkr.SelectedIndex]],
                                    LogoByte64 = logobase64, OwnerPictureByte64 = ownerbase64, HRMail = hremail.Text,
                                    Email = email.Text, CountryID =keycont,
                                    PackageID = keypack,
                                    IsAutomatedDailyReport=isAutomatedDailyReport
                                }), true, false);

                            if (restService.fullresult.Success)
                            {
                                // The login uses the same username and password just registered.
                                // The message from this second call is the one shown next.
                                var response = await restService.LogIn(usernameEntry.Text, passwordEntry.Text);
                                if (restService.fullresult.Success)
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    await this.DisplayAlert("Task Manager", restService.fullresult.ArabicMessage, "ok");
                                    // Activation is pushed as a modal page, with the string
                                    // argument "1" passed to its constructor.
                                    await Navigation.PushModalAsync(new ActivationPage("1"));
                                }
                                else
                                {
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                    await this.DisplayAlert("Task Manager", restService.fullresult.ArabicMessage, "try again");
                                }
                            }
                            else
                            {
                                // A failed create shows the server's Arabic message and stays on
                                // the form so the user can fix the data and submit again.
                                await this.DisplayAlert("Task Manager", restService.fullresult.ArabicMessage, "ok");
                                loadNotifiy.IsVisible = false;
                                loadNotifiy.IsRunning = false;
                                loadNotifiy.IsVisible = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        loadNotifiy.IsVisible = false;
                        loadNotifiy.IsRunning = false;
                    }
                }
                else
                {
                    // Offline path: the indicator was never shown here, so these two lines only
                    // reset it.
                    loadNotifiy.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                    await this.DisplayAlert("Task Manager", "There is no Internet connection", "ok");
                }
            }
            else {
                await this.DisplayAlert("Task Manager", "Please Enter all the Data", "ok");
            }

        }

        private async void BackToLoginBtn_Clicked(object sender,EventArgs e) {
            await Navigation.PopModalAsync();
        }
        /// <summary>
        /// Runs for both the user's choice and the reset at the end; the reset sets the index to
        /// -1, which skips the whole block.
        /// </summary>
        private async void picker_SelectedIndexChanged(object sender, EventArgs e) {
            if (picker.SelectedIndex != -1) {
                selectedAttach = picker.Items[picker.SelectedIndex];

                // The label is turned back into its code through OwnerSelection: "Camera" gives 1,
                // "Gallery" gives 2.
                key = OwnerSelection[selectedAttach];

                if (key == 1) {
                    try {
                        var imageBase64 = await Utilities.TakeImage();
                        if (imageBase64 == null)
                            return;
                        ownerbase64 = imageBase64;
                        ownerlogo.Source = Utilities.ConvertToImageSource(ownerbase64);
                    } catch (Exception ex) {
                        await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }

                } else {
                    try {
                        var imageBase64 = await Utilities.SelectImage();
                        if (imageBase64 == null)
                            return;
                        ownerbase64 = imageBase64;
                        ownerlogo.Source = Utilities.ConvertToImageSource(ownerbase64);
                    } catch (Exception ex) {
                        await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }
                }
            }
            // Clearing the selection lets the same source be chosen again next time, because
            // choosing an already selected index raises no change event.
            picker.SelectedIndex = -1;
        }
        /// <summary>
        /// Stores the chosen category's Id for the create request. If the picker loses its
        /// selection, a prompt asks for a category instead.
        /// </summary>
        private void companyFieldPkr_SelectedIndexChanged(object sender,EventArgs e) {

            if (companyFieldPkr.SelectedIndex != -1) { 
              keycat = ((Category)companyFieldPkr.SelectedItem).Id;
            }
            else { this.DisplayAlert("Task Manager", "Please select Category", "OK");}
        }
        private void country_SelectedIndexChanged(object sender, EventArgs e) {
            if (country.SelectedIndex != -1)
            { 
            keycont = ((Country)country.SelectedItem).Id;
            }
            else { this.DisplayAlert("Task Manager", "Please select Country", "OK"); }
        }
        /// <summary>
        /// Same pattern as the category and country handlers, reading PackageID from the Packagee
        /// model into keypack.
        /// </summary>
        private void package_SelectedIndexChanged(object sender, EventArgs e) {
            if (package.SelectedIndex != -1)
            { 
            keypack = ((Packagee)package.SelectedItem).PackageID ;
            }
            else { this.DisplayAlert("Task Manager", "Please select Package", "OK"); }
        }

        /// <summary>
        /// Runs only when the repeat-password field changes, comparing its new text to
        /// passwordEntry. Editing the first password afterwards does not update the mark.
        /// </summary>
        private void RpasswordEntry_TextChanged(object sender, TextChangedEventArgs e) {
            if(e.NewTextValue == passwordEntry.Text) {
                valid.Text = "✔";
                valid.TextColor = Color.Green;

            }else {
                valid.Text = "✘";
                valid.TextColor = Color.Red;
            }
        }

        /// <summary>
        /// The switch value is stored in a field because the create request reads
        /// isAutomatedDailyReport, not the control.
        /// </summary>
        private void Switch_Toggled(object sender,ToggledEventArgs e)
        {
            isAutomatedDailyReport = e.Value;
        }
    }

}

/*
 * Profile page that lets the user replace an owner picture and open account settings through two
 * pickers that show no field of their own. Tapping the image or the settings view focuses the
 * matching picker. Its SelectedIndexChanged handler maps the chosen label back to an integer code
 * through a dictionary built in the constructor, then acts on that code. The captured picture, a
 * base64 string, is kept in a field, copied to the static ProfileViewModel.ownerpic and shown in
 * the image. Both handlers set their picker back to -1 when done.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using System;
using System.Collections.Generic;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Maps localized picker labels to action codes: 1 takes a photo with the camera; any other
        /// code opens the gallery.
        /// </summary>
        Dictionary<string, int> OwnerSelection;
        /// <summary>
        /// Filled only in the constructor, so the options it holds depend on the account type read
        /// at that moment.
        /// </summary>
        Dictionary<string, int> SettingsSelection;
        /// <summary>
        /// Holds the most recent picture as base64, as returned by TakeImage or SelectImage.
        /// </summary>
        string logobase64;
        string ownerbase64;
        string selectedAttach;
        string selectedSetting;
        int key;
        int keysetting;
        int keyemp;
        public ProfilePage()
        {
            InitializeComponent();
            // Profile is async void, so the constructor carries on without waiting for
            // LoadDataAsync to finish.
            Profile();
            // AccountType is read through .Value, so it must have a value when this page is built.
            var mobileUser = ObreRel.Helper.Utilities.SQlLiteMobileUser;
            var TapGesture = new TapGestureRecognizer();
            TapGesture.Tapped += OwnerLogo_Tapped;
            image.GestureRecognizers.Add(TapGesture);


            var backGesture = new TapGestureRecognizer();
            backGesture.Tapped += Back_Tapped;
            back.GestureRecognizers.Add(backGesture);

            title.Text = AppResources.EditProfile;

            var settingsGesture = new TapGestureRecognizer();
            settingsGesture.Tapped += Settings_Tapped;
            settings.GestureRecognizers.Add(settingsGesture);


            OwnerSelection = new Dictionary<string, int>()
                {
                    { AppResources.Camera, 1},
                    { AppResources.Gallary, 2},
                };
            // Only account type 1 gets the third option, EditCompany, with code 3.
            if (mobileUser.AccountType.Value == 1)
            {
                SettingsSelection = new Dictionary<string, int>()
            {
                { AppResources.ChangePassword, 1},
                { AppResources.ChangePhone, 2},
                { AppResources.EditCompany, 3},
            };

            }
            else
            {
                SettingsSelection = new Dictionary<string, int>()
            {
                { AppResources.ChangePassword, 1},
                { AppResources.ChangePhone, 2},
            };
            }
            // The labels are dictionary keys, so they must be unique strings, and they are looked
            // up again from the picker's item text.
            foreach (string item in OwnerSelection.Keys)
            {
                picker.Items.Add(item);
            }
            foreach (string item in SettingsSelection.Keys)
            {
                pickersettings.Items.Add(item);
            }

        }



        /// <summary>
        /// Focusing the picker opens its selection list, which is the only UI this option shows.
        /// </summary>
        void Settings_Tapped(object sender, EventArgs e)
        {
            pickersettings.Focus();
        }


        /// <summary>
        /// Pops the top modal from the detail navigation of the root page. App.CustomePage is used
        /// first, and MainPage only when it is null.
        /// </summary>
        void Back_Tapped(object sender, EventArgs e)
        {
            ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopModalAsync();

        }
        void OwnerLogo_Tapped(object sender, EventArgs e)
        {
            picker.Focus();
        }

        void Editprofiletap_Tapped(object sender, EventArgs e)
        {
            ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopModalAsync();

        }
        /// <summary>
        /// Copies JobTitleStr into the entry before loading, so the entry shows the value held
        /// before LoadDataAsync runs. Any exception is ignored.
        /// </summary>
        public async void Profile()
        {
            try
            {

                var viewModel = BindingContext as ProfileViewModel;
                if (viewModel != null)
                {
                    ownerNameEntry.Text = viewModel.JobTitleStr;
                    await viewModel.LoadDataAsync();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Pushes the same page as settings option 2.
        /// </summary>
        async void ChangeNumber_Clicked(object sender, EventArgs e)
        {

            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushModalAsync(new ChangePhoneNumber());

        }


        private async void pickersettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Setting SelectedIndex to -1 at the end raises this event again, and this check
                // makes that second call do nothing.
                if (pickersettings.SelectedIndex != -1)
                {
                    selectedSetting = pickersettings.Items[pickersettings.SelectedIndex];

                    keysetting = SettingsSelection[selectedSetting];
                    if (keysetting == 1)
                    {
                        try
                        {
                            var vm = BindingContext as ProfileViewModel;
                            if (vm != null)
                            {
                                // Option 1 (ChangePassword) opens no page. It only sets IsVisible
                                // on the view model for views bound to it.
                                vm.IsVisible = true;

                            }
                        }
                        catch (Exception ex)
                        {
                            // The error alert uses Application.Current.MainPage, not
                            // App.CustomePage as the navigation call does.
                            await ((RootPage)App.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                        }
                    }

                    else if (keysetting == 2)
                    {
                        try
                        {
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushModalAsync(new ChangePhoneNumber());

                        }
                        catch (Exception ex)
                        {
                            await ((RootPage)App.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                        }

                    }

                    else if (keysetting == 3)
                    {
                        try
                        {
                            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushModalAsync(new EditCompanyProfile());

                        }
                        catch (Exception ex)
                        {
                            await ((RootPage)App.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                        }

                    }

                    // Clearing the selection lets the user choose the same option again later.
                    pickersettings.SelectedIndex = -1;

                }
            }

            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// Example: choosing the Gallary label gives key 2, which is not 1, so the else branch
        /// calls SelectImage.
        /// </summary>
        private async void picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (picker.SelectedIndex != -1)
            {
                selectedAttach = picker.Items[picker.SelectedIndex];

                key = OwnerSelection[selectedAttach];
                if (key == 1)
                {
                    try
                    {
                        var taken = await Helper.Utilities.TakeImage();
                        // A null result means no picture was taken, so the picker is cleared and
                        // the current image stays.
                        if (taken == null)
                        {
                            picker.SelectedIndex = -1;
                            return;
                        }
                        this.logobase64 = taken;
                        // Writing the static field lets ProfileViewModel use the new picture
                        // without any reference to this page.
                        ProfileViewModel.ownerpic = this.logobase64;
                        image.Source = ObreRel.Helper.Utilities.ConvertToImageSource(this.logobase64);

                    }
                    catch (Exception ex)
                    {
                        // After an error the alert is shown, and the method still reaches the
                        // reset below.
                        await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }
                }

                else
                {
                    try
                    {
                        var selected = await Helper.Utilities.SelectImage();
                        if (selected == null)
                        {
                            picker.SelectedIndex = -1;
                            return;
                        }
                        this.logobase64 = selected;
                        ProfileViewModel.ownerpic = this.logobase64;
                        image.Source = ObreRel.Helper.Utilities.ConvertToImageSource(this.logobase64);

                    }
                    catch (Exception ex)
                    {
                        await ((RootPage)Application.Current.MainPage).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }
                }
                // Reset so the same source can be chosen again; a cancel (early return above)
                // resets it before returning.
                picker.SelectedIndex = -1;

            }
        }




    }
}

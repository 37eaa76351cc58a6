/*
 * Shows the device's contacts through the ContactsViweModel set as the page's BindingContext, and
 * opens a contact's task page when one is chosen. Appearing puts the list into its refreshing
 * state, and the Refreshing handler loads contacts for the current platform and binds them sorted.
 * Typing in the search bar reloads them with the typed text as a filter. Picking a member contact
 * stores its ID in the static ToAndByUserTasksVM.uid and in the application's "ContactID" property
 * before ContactsTasks is pushed. Leaving the page sets a static flag in the view model and asks
 * it to close its connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.SQLite;
using ObreRel.Model;
namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MobileContacts : ContentPage
    {
        List<UserContact> Contact;
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        string contactp;
        public MobileContacts()
        {
            InitializeComponent();

        }



        protected override void OnDisappearing()
        {
            // Static flag in the view model, set before its connection is closed and cleared again
            // in OnAppearing.
            ContactsViweModel.isdisAppering = true;
            ContactsViweModel.Connection_Closed();
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            ContactsViweModel.isdisAppering = false;
            base.OnAppearing();
            ListView1.BeginRefresh();
            // Wipes every application property, including any "ContactID" left from an earlier
            // selection.
            Application.Current.Properties.Clear();
        }

        /// <summary>
        /// Loads all contacts (empty filter) and binds them with pinned contacts first, then by
        /// LastActionDate from newest to oldest within each pin group.
        /// </summary>
        public async void Test()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;


                var DataConText = this.BindingContext as ContactsViweModel;
                if (DataConText != null)
                {
                    DataConText.IsLoading = true;

                    // On any other platform nothing is loaded, but the view model's current
                    // ContactList is still bound.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        await DataConText.AllContactsAndroid("");
                    }
                    else if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        await DataConText.AllContactsiOS("");
                    }
                    // Publishes this page instance through a static field of the view model.
                    ObreRel.ViewModel.ContactsViweModel.mobileContacts = this;
                    // Clearing the source first makes the ListView rebuild its rows even if the
                    // new source holds the same items.
                    ListView1.ItemsSource = null;
                    ListView1.ItemsSource = DataConText.ContactList.OrderByDescending(t => t.IsPin).ThenByDescending(t => t.LastActionDate).ToList();

                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;

                }
            }
            catch (Exception ex)
            {

            }
        }


        void MainListView_Refreshing(object sender, EventArgs e)
        {
            Test();
            // Test is not awaited, so this runs once Test reaches its first await, before the
            // contacts finish loading.
            if (ListView1.IsRefreshing)
            {
                ListView1.EndRefresh();
            }
        }

        void navigationDrawerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {

        }
        void MenuItem_Call_Clicked(object sender, EventArgs e)
        {

            var item = (MenuItem)sender;
           
            DisplayAlert("Delete Context Action", item.CommandParameter + " delete context action", "OK");
            Device.OpenUri(new Uri("tel:" + "01000000000"));

        }



        void ListView1_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Setting SelectedItem to null at the end raises this event again with null, and this
            // return ends that second call.
            if (e.SelectedItem == null)
                return;
            if (e.SelectedItem != null)
            {
                var cl = (UserContact)e.SelectedItem;
                var id = cl.Contact_ID;


                ObreRel.ViewModel.ToAndByUserTasksVM.uid = cl.Contact_ID;


                // An ID of -1 marks a contact that is not a member, as the alert text says, so no
                // task page is opened.
                if (id != -1)
                {
                    Application.Current.Properties["ContactID"] = id;
                    Navigation.PushAsync(new ContactsPages.ContactsTasks(id));
                }
                else
                {
                    DisplayAlert("Task Manager", "This Contact is not a Member please invite", "ok");


                }
            }
            ((ListView)sender).SelectedItem = null;

        }

        void ListView1_Focused(object sender, FocusEventArgs e)
        {
            DisplayAlert("Task Manager", "This Contact is not a Member please invite", "ok");
        }

        /// <summary>
        /// Reloads contacts using the new search text as the filter and binds ContactList as is,
        /// without the pin and date ordering Test applies.
        /// </summary>
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                var DataConText = this.BindingContext as ContactsViweModel;
                if (DataConText != null)
                {





                    DataConText.IsLoading = true;

                    if (Device.OS == TargetPlatform.Android)
                    {
                        await DataConText.AllContactsAndroid(e.NewTextValue);
                    }
                    else if (Device.OS == TargetPlatform.iOS)
                    {
                        await DataConText.AllContactsiOS(e.NewTextValue);
                    }

                    ObreRel.ViewModel.ContactsViweModel.mobileContacts = this;
                    ListView1.ItemsSource = null;
                    ListView1.ItemsSource = DataConText.ContactList;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {

            }
        }

        void MenuItem_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The as cast gives null when CommandParameter is not a UserContact, and the null
                // access that follows is caught below.
                var contact = ((MenuItem)sender).CommandParameter as ObreRel.Model.UserContact;
                Device.OpenUri(new Uri("tel:" + contact.Contact_Number));
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Does the same as item selection for a UserContact passed in, but navigates and alerts
        /// through the Detail page of App.CustomePage, or of MainPage when that is null. The cast
        /// throws if that page is not a RootPage, and the catch swallows it.
        /// </summary>
        async void ApplyTeamMemberTasks(object obj)
        {
            try
            {




                var cl = (UserContact)obj;
                var id = cl.Contact_ID;


                ObreRel.ViewModel.ToAndByUserTasksVM.uid = cl.Contact_ID;


                if (id != -1)
                {
                    Application.Current.Properties["ContactID"] = id;


                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.Navigation.PushAsync(new ContactsPages.ContactsTasks(id));

                }
                else
                {
                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "This Contact is not a Member please invite", "ok");


                }
            }
            catch (Exception ex)
            {

            }


        }

        void ListView1_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}

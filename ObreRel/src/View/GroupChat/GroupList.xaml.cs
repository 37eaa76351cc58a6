/*
 * Page that lists the current user's chat groups. The list loads once on construction and again on
 * every refresh. Showing the page starts a refresh, so it reloads each time it appears. Groups
 * come from the ChatGroupVM set as BindingContext, and load errors are shown in an alert.
 */
using System;
using System.Collections.Generic;

using static ObreRel.Helper.Utilities;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.GroupChat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupList : ContentPage
    {
        /// <summary>
        /// Holds the shared singleton data source, which is used to check for local data.
        /// </summary>
        private SQLite.SQlLiteDataSource sql = SQLite.SQlLiteDataSource.SQlLiteDataSourceTon;
        public GroupList()
        {
           
            InitializeComponent();
            sql = SQLite.SQlLiteDataSource.SQlLiteDataSourceTon;
            List();
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                create.TextColor = Color.White;
                GroupList1.SeparatorVisibility.Equals(false);
                GroupList1.SeparatorColor.Equals(Color.Transparent);
            }


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Starting a refresh raises the Refreshing event, which is handled by
            // GroupList_Refreshing and calls List again.
            GroupList1.BeginRefresh();

        }

        public async void List()
        {
            
            try
            {
                // If the local store is empty or the user is not activated, nothing loads and the
                // current list stays.
                if (!sql.EmptyData() && SQlLiteMobileUser.IsActivated)
                {
                    ToAndByUserTasksVM.UserID = SQlLiteMobileUser.Accid;
                    // When BindingContext is not a ChatGroupVM, this is null and no groups load.
                    var Holder = (BindingContext as ChatGroupVM);
                    if (Holder != null)
                    {
                        Holder.IsLoading = true;
                        await Holder.LoadGroupsForCurUser();
                        GroupList1.ItemsSource = (Holder.GroupLists);
                    }
                    Holder = null;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while loading is shown to the user as an alert with its
                // message.
                await DisplayAlert("Task Manager", e.Message, "OK");

            }


        }

        void GroupList_Refreshing(object sender, EventArgs e)
        {
            List();
            // List is not awaited, so the refresh can end before the groups arrive.
            if (GroupList1.IsRefreshing)
            {
                GroupList1.EndRefresh();
            }
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // The push is not awaited, so it returns before the new page is shown.
            Navigation.PushAsync(new CreateGroup());
        }

        void GroupList1_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}

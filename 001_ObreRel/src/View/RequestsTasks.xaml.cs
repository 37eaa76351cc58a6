using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObreRel.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestsTasks : ContentPage
	{
        public Xam.Plugin.PopupMenu Popup;
        public new IList<string> ListItems { get; set; } = new List<string>();
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        public RequestsTasks ()
		{
			InitializeComponent ();
			ListItems.Add("Item 1");
			ListItems.Add("This is the second item");
			ListItems.Add("3rd Item <3");
			Popup = new Xam.Plugin.PopupMenu();
			Popup.ItemsSource = ListItems.ToList();
			Requests();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        private void RequestList_Refreshing(object sender, EventArgs e)
        {
            Requests();
            // Requests returns at its first await, so this runs before the reload finishes and
            // ends the pull-to-refresh indicator straight away.
            if (RequestList.IsRefreshing)
            {
                RequestList.EndRefresh();
            }
        }
        private void RequestList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
        }
        /// <summary>
        /// Starts an online reload of the task list. The spinner is set first and cleared only
        /// inside the main-thread callback, so when offline or when the result status is false the
        /// spinner stays on until the pull handler ends it.
        /// </summary>
        public async void Requests()
        {
            RequestList.IsRefreshing=true;
            await Task.Run(() =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The request and the ItemsSource update run on the UI thread, because
                    // ListView properties are set here; the surrounding Task.Run only performs the
                    // connectivity check off that thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var json = new Connection().GetAllYourTask(GlblVar.getInstances.user.userId);
                        OUTPUT.TASKSOUTPUT result = JSONSerialization.DeserializeTasks(json);
                        if (result.status)
                        {
                            // An empty result list leaves the previous ItemsSource in place and
                            // shows the NoData message instead of clearing the list.
                            switch (result.rep.Count != 0)
                            {
                                case true:
                                    RequestList.ItemsSource = result.rep;
                                    break;
                                default:
                                    AppResources.ResourceManager.GetString("NoData").DisplayMessage(AppResources.AppName);
                                    break;
                            }

                        }
                        RequestList.IsRefreshing = false;
                    });
                }
            });

        }
        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace text reloads the full list from the server rather than
            // filtering.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                await Task.Run(() =>
                {
                    List<TasksInfo> querysList = Connection.GetAllTasks;
                    List<TasksInfo> searchResult = null;
                    // Matching uses ordinal, case-sensitive Contains on each field, so "abc" does
                    // not match "ABC". A task with any null field among these throws.
                    searchResult = querysList.ToList().FindAll(
                      delegate (TasksInfo p)
                          { return p.cpname.Contains(e.NewTextValue) || p.title.Contains(e.NewTextValue) || p.quantity.Contains(e.NewTextValue) || p.type.Contains(e.NewTextValue) || p.status.Contains(e.NewTextValue) || p.startDate.Contains(e.NewTextValue); });

                    RequestList.ItemsSource = searchResult;
                });
            }
            else
            {
                Requests();
            }
        }
        private void Button_Clicked(object sender, EventArgs e)
        {
            Popup?.ShowPopup(sender as Xamarin.Forms.View);
        }
        private void done_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}

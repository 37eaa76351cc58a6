using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.ViewModel;
using ObreRel.Helper;
using ObreRel.Helpers;
using Plugin.Connectivity;

namespace ObreRel.View.SideMenu.MyTeamMembersTrace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToDo : ContentPage
    {
        /// <summary>
        /// Static, so each new page replaces the instance shared by all pages.
        /// </summary>
        public static MRestService WScaller;
        public ToDo()
        {
            InitializeComponent();
            // Not awaited, so construction continues while loading runs.
            ToDos();
            WScaller = new Helper.MRestService();
        }
      protected override void OnAppearing()
        {
            base.OnAppearing();
            // This raises the list's Refreshing event.
            TodoList.BeginRefresh();
          
        }
        public async void ToDos()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var model = this.BindingContext as ToAndByUserTasksVM;
                   // Without a matching binding context nothing loads and no message appears.
                   if (model != null) { 
                    await model.LoadToDoMemberTasks();
                    TodoList.ItemsSource = model.ToDoItemsToUser;
                    }
                }
                else
                {
                    await DisplayAlert("Task Manager", "No Internet connection", "OK");
                }
            }
            catch (Exception e)
            {
                // The cast expects the current page to be a RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", e.Message, "OK");
            }
        }

        void TodoList_Refreshing(object sender, EventArgs e)
        {
            ToDos();
            if (TodoList.IsRefreshing)
                TodoList.EndRefresh();
        }
    }
}

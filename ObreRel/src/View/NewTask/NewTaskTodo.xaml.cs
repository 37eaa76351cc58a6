/*
 * Builds a to-do list page which, if the copy flag on ToAndByUserTasksVM is set, loads items
 * through NewTaskViewModel once a connection is found. Errors become alerts, and a refresh started
 * on appearing is ended right away by the refresh handler.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.ViewModel;
using ObreRel.Model;
using Plugin.Connectivity;
using ObreRel.UiCustom;

namespace ObreRel.View.NewTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTaskTodo : ContentPage
    {
        public NewTaskTodo()
        {

            InitializeComponent();
            // On iOS the bordered control is hidden and the plain stack is shown instead.
            if (Device.OS == TargetPlatform.iOS)
            {
                borderTodo.IsVisible = false;
                stack.IsVisible = true;
            }
            if (ToAndByUserTasksVM.IsCopy)
            {
                ToDo();
            }            
        }
        /// <summary>
        /// Being async void, it cannot be awaited by the constructor, so it catches its own
        /// exceptions.
        /// </summary>
        public async void ToDo()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert("Task Manager",
                           "No Internet connection", "OK");
                    return;
                }
                // Nothing is loaded when BindingContext is null or is not a NewTaskViewModel.
                var vm = BindingContext as NewTaskViewModel;
                if (vm != null)
                {
                    // The list is static and shared by all instances, so it is emptied before each
                    // reload.
                    NewTaskViewModel.toDoItems.Clear();
                    await vm.LoadToDoMemberTasks();
                    TodoList.ItemsSource = vm.ToDoItems;
                }
            }
            catch (Exception ex)
            {
                // Uses MainPage when App.CustomePage is null; the cast throws if that page is not
                // a RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager",
                        ex.Message, "OK");
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            TodoList.BeginRefresh();
        }

        private void TodoList_Refreshing(object sender, EventArgs e)
        {
            // Any refresh, including the one from OnAppearing, ends at once and loads no data.
            if (TodoList.IsRefreshing)
                TodoList.EndRefresh();
        }
    }
}

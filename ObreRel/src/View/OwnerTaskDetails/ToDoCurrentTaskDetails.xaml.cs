using System;
using ObreRel.Helpers;
using ObreRel.View;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ObreRel.View.OwnerTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ToDoCurrentTaskDetails : ContentPage
    {

        public ToDoCurrentTaskDetails()
        {
            InitializeComponent();

            // On iOS the bordered layout is hidden and the stack layout shown instead.
            if (Device.OS == TargetPlatform.iOS)
            {
                borderTodo.IsVisible = false;
                stack.IsVisible = true;
            }

            ToDo();
        }

        async public void ToDo()
        {
            try
            {
                loadNotifiy.IsRunning = loadNotifiy.IsVisible = true;
                var vm = this.BindingContext as ToAndByUserTasksVM;

                // With no matching view model, nothing loads and the spinner stays visible.
                if (vm != null)
                {
                    await vm.LoadToDoTasksByUser();

                    TodoList.ItemsSource = vm.ToDoItems;

                    loadNotifiy.IsRunning = loadNotifiy.IsVisible = false;
                }
                vm = null;
            }
            catch (Exception e)
            {
                loadNotifiy.IsRunning = loadNotifiy.IsVisible = false;
            }
        }

        void TodoList_Refreshing(object sender, System.EventArgs e)
        {
            ToDo();
            if (TodoList.IsRefreshing)
            {
                TodoList.EndRefresh();
            }
        }
    }
}

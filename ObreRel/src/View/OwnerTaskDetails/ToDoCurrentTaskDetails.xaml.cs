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
                var BindingContext = this.BindingContext as ToAndByUserTasksVM;

                if (BindingContext != null)
                {
                    await BindingContext.LoadToDoTasksByUser();

                    TodoList.ItemsSource = BindingContext.ToDoItems;

                    loadNotifiy.IsRunning = loadNotifiy.IsVisible = false;
                }
                BindingContext = null;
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

/*
 * Loads performance figures and shows them as text labels plus a pie chart of progress against the
 * rest of 100. The constructor starts the load through the page's binding context, then moves the
 * XAML Stack inside a new CrossPie that becomes the page content. The load copies static values
 * from ContactsViweModel into the labels and into this class's static fields, then adds the chart
 * slices. Any exception is shown as an alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Multilingual;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using Cross.Pie.Forms;

namespace ObreRel.View.SideMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyPerformance : ContentPage
	{
        public static string name;
        public static string title;
        public static string Img;

        public static int tasksinDanger;
        public static int TotalProg;
        public static int tasks;
        public static int members;

        
       
        CrossPie Pie { get; set; }

        public MyPerformance()
        {
            InitializeComponent();
         
            // Not awaited; the constructor carries on once the load reaches its first await.
            MyPerform();
            Content = Pie = new CrossPie();
            // Pushes the labels to the bottom of the chart area.
            Stack.VerticalOptions = LayoutOptions.End;
            Pie.Content = Stack;
            
            Pie.WidthRequest = 500;
            Pie.Margin = new Thickness(0, -100, 0, 0);
        }

        void AddItems()
        {
            
            // The two slices always sum to 100; for example, TotalProg 30 gives Ideal 70 and
            // Progress 30.
            Pie.Add(new PieItem { Title = "Ideal", Value = 100-TotalProg, Color = Color.Aquamarine });
            Pie.Add(new PieItem { Title = "Progress", Value = TotalProg, Color = Color.Green });
            Pie.IsPercentVisible = false;
           

            // Redraws the chart after the slices and settings change.
            Pie.Update();
        }
        async void MyPerform()
        {
            try
            {
                ObreRel.ViewModel.ContactsViweModel vm = BindingContext as ObreRel.ViewModel.ContactsViweModel;

                if (vm != null)
                {
                vm.IsLoading = true;

                await vm.LoadMyPerformance();

                vm.IsLoading = false;
            Title.Text = AppResources.Position + ViewModel.ContactsViweModel.title;

            TasksinDanger.Text = AppResources.Danger+ViewModel.ContactsViweModel.tasksinDanger;
            
            noOfTasks.Text = AppResources.NoTasks+ViewModel.ContactsViweModel.tasks;
            noOfTeam.Text = AppResources.MembersNumber+ViewModel.ContactsViweModel.members;
            tasksinDanger = ViewModel.ContactsViweModel.tasksinDanger;
            TotalProg = ViewModel.ContactsViweModel.TotalProg;
            members = ViewModel.ContactsViweModel.members;
            tasks = ViewModel.ContactsViweModel.tasks;

            var currentCulture = CrossMultilingual.Current.CurrentCultureInfo;
            string lang = currentCulture.TwoLetterISOLanguageName;
            // For Arabic, right-aligns the task labels to suit right-to-left reading.
            if (currentCulture.TwoLetterISOLanguageName.Equals("ar") ){

                this.noOfTasks.HorizontalOptions = LayoutOptions.End;
                this.TasksinDanger.HorizontalOptions = LayoutOptions.End;
                this.noOfTasks.Margin = new Thickness(0, 0, 10, 0);

            }
                }
            // Also runs when the binding context is not a ContactsViweModel; the slices then use
            // TotalProg's earlier value, 0 at first.
            this.AddItems();
            }
            catch (Exception ex)
            {
                // Shows the alert on the Detail page of App.CustomePage, or of MainPage if that is
                // null.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
    }
}

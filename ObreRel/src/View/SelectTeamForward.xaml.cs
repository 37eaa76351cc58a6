/*
 * Lists team members from the ToAndByUserTasksVM in its BindingContext, loading all of them when
 * built, reloading filtered by the search text on each change, and closing as a modal of the root
 * page's detail on button click.
 */
using System;
using System.Threading.Tasks;
using ObreRel.ViewModel;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTeamForward : ContentPage
    {
        public SelectTeamForward()
        {
            InitializeComponent();
            // Runs after InitializeComponent so a BindingContext set in the XAML is already
            // present; without one, nothing loads.
            Load();
        }

        public async void Load()
        {
            try
            {
                ToAndByUserTasksVM VM = this.BindingContext as ToAndByUserTasksVM;
                if (VM != null)
                {
                    VM.IsLoading = true;
                    // An empty filter asks for every team member.
                    await VM.LoadDataTeamMemebreAsync("");
                    VM.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                // Load errors go to an alert on the root page's detail, using App.CustomePage when
                // set and the main page otherwise.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }


        async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            ToAndByUserTasksVM VM = this.BindingContext as ToAndByUserTasksVM;
            if (VM != null)
            {
                VM.IsLoading = true;
                await VM.LoadDataTeamMemebreAsync(e.NewTextValue);
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;

            }
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            RootPage CustomePage = (RootPage)(App.CustomePage ?? Application.Current.MainPage);
            CustomePage.Detail.Navigation.PopModalAsync();

        }
    }
}

/*
 * Each time the page appears, this code reloads the team member list into the page's view model.
 * While loading it sets the busy flag that the activity indicator binds to, and it shows any load
 * failure in an alert.
 */
using System;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTeamWork : ContentPage
    {
        public SelectTeamWork()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (this.BindingContext is NewTaskViewModel vm)
                {
                    vm.IsLoading = true;
                    await vm.LoadDataAsync("");
                    vm.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                // The alert is shown on the Detail of App.CustomePage, or of the main page when
                // that is null. The chosen page must be a RootPage for the cast to succeed.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
    }
}

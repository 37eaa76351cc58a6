/*
 * Page where the current user edits a task's progress with sliders, working through a
 * ShowTaskDetialsViewModel set as its BindingContext. When the page appears, it asks the view
 * model to load its data. One slider handler snaps values to whole steps, and the other copies the
 * slider value into the view model's Ameter. Any errors are shown as alerts on the root page's
 * Detail page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ObreRel.View
{
    public partial class EditTaskDetailsCurUserPage : ContentPage
    {
        public EditTaskDetailsCurUserPage()
        {
            InitializeComponent();
            Title = "Edit Task Progress";
        }
        void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {

            // Rounds to the nearest whole number, so 3.6 becomes 4 and the slider moves in steps
            // of one.
            var newStep = Math.Round(e.NewValue / 1.0);
            ((Slider)sender).Value = newStep * 1.0;

        }

        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // If the BindingContext is missing or of another type, no data is loaded and no
                // error is shown.
                var viewModel = BindingContext as ViewModel.ShowTaskDetialsViewModel;

                if (viewModel != null)
                {
                    await viewModel.LoadDataAsync();
                }
            }
            catch (Exception ex)
            {
                // Uses App.CustomePage if it is set and MainPage otherwise, and casts either one
                // to RootPage.
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");

            }
          
        }

        void slider_ValueChanged_1(object sender, ValueChangedEventArgs e)
        {
            try
            {
                var viewModel = BindingContext as ViewModel.ShowTaskDetialsViewModel;

                if (viewModel != null)
                {
                    // The slider's double value is narrowed to float, for example 4.0 becomes 4f.
                    viewModel.Ameter = (float)((Slider)sender).Value;
                }
            }
            catch (Exception ex)
            {
                ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
    }

}

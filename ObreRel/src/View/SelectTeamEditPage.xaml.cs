/*
 * Each time the page appears, asks its view model to load team members, holding the view model's
 * loading flag up meanwhile, and shows any failure message in an alert.
 */
using System;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using ObreRel.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectTeamEditPage
	{
		public SelectTeamEditPage ()
		{

			InitializeComponent ();

		}
		protected async override void OnAppearing()
		{
			try
			{
				base.OnAppearing ();
				// With any other binding context, the cast gives null and nothing loads.
				var vm = BindingContext as ShowTaskDetialsViewModel;
				if (vm != null)
				{
					vm.IsLoading = true;
					await vm.LoadTeamMembers();
					vm.IsLoading = false;
				}
			}
			catch (Exception ex)
			{
				// Uses the main page when App.CustomePage is null; that page must be a RootPage.
				await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert ("Task Manager", ex.Message, "OK");
			}
		}
	}
}

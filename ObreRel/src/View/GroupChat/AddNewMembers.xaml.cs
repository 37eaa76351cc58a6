/*
 * Lists members to add to a chat group: the constructor stores the group id and starts loading
 * through the bound view model, and pull-to-refresh reruns that load.
 */
using System;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.GroupChat
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddNewMembers : ContentPage
	{
		ChatGroupVM viewmodel;
		/// <summary>
		/// Static, so the latest constructor call sets the id for every instance.
		/// </summary>
		static int GroupID;
		public AddNewMembers(int gID)
		{
			InitializeComponent();
			GroupID = gID;
			ViewMembers();

		}
		async void ViewMembers()
		{
			try
			{
				loadNotifiy.IsRunning = true;
				loadNotifiy.IsVisible = true;
				base.OnAppearing();
				viewmodel = this.BindingContext as ChatGroupVM;
				// If the binding context is not a ChatGroupVM, nothing loads and the spinner keeps
				// running.
				if (viewmodel != null)
				{
					await viewmodel.LoadAddMembers(GroupID);
					loadNotifiy.IsRunning = false;
					loadNotifiy.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
			}
		}

		private void SessionsList_Refreshing(object sender, EventArgs e)
		{
			// ViewMembers is not awaited, so refreshing ends before loading finishes.
			ViewMembers();
			if (SessionsList.IsRefreshing)
			{
				SessionsList.EndRefresh();
			}
		}
	}
}

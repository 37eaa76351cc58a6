/*
 * Loads the task's reference users as soon as the page is built. The constructor starts
 * LoadRefrenceUsers without awaiting it. That method uses the page's ShowTaskDetialsViewModel
 * binding context, or a new one if none is set, and sets IsLoading around the load. Any exception
 * is shown in an alert on the root page's detail.
 */
using System;

using Xamarin.Forms;
using ObreRel.ViewModel;

namespace ObreRel.View
{
	public partial class UsersOfATaskAmeterState : ContentPage
	{

		public UsersOfATaskAmeterState()
		{
			InitializeComponent();
			LoadRefrenceUsers();
		}

		public async void LoadRefrenceUsers()
		{
			try
			{
				var ViewModelRefrence = this.BindingContext as ShowTaskDetialsViewModel;

				if (ViewModelRefrence == null)
				   ViewModelRefrence = new ShowTaskDetialsViewModel();

				ViewModelRefrence.IsLoading = true;
				await ViewModelRefrence.LoadDataTaskRefrencesAsync();
				ViewModelRefrence.IsLoading = false;
				ViewModelRefrence = null;
			}
			catch (Exception ex)
			{
				await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
			}
		}
	}
}

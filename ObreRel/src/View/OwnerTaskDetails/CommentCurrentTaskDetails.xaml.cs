/*
 * Loads a user's task comments into the bound view model and maps slider moves onto view-model
 * properties. Loading starts in the constructor and again on pull-to-refresh, and the activity
 * indicator is hidden when a load finishes or throws.
 */
using System;

using Xamarin.Forms;
using ObreRel.Helpers;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using ObreRel.Model;


namespace ObreRel.View.OwnerTaskDetails
{
	public partial class CommentCurrentTaskDetails : ContentPage
	{
		public CommentCurrentTaskDetails ()
		{
			InitializeComponent ();
		 
			Comments();
           
		}

	   /// <summary>
	   /// Assigning Value raises this handler again with the rounded value, so a move to 1.6 first
	   /// sets Priority to (int)1.6 = 1, then to 2.
	   /// </summary>
	   void  Slider_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			
			var newStep = Math.Round( e.NewValue / 1);
			((Slider)sender).Value = newStep * 1;

			var viewModel = this.BindingContext as ToAndByUserTasksVM;
			if (viewModel != null)
			{
				var priority = (Priority)(int)e.NewValue;
				viewModel.Priority = priority;
				
			}
		}
		/// <summary>
		/// Async void, so callers cannot await it; exceptions become an alert instead of
		/// propagating.
		/// </summary>
		public async void Comments()
		{
			try
			{
				this.loadNotifiy.IsRunning = true;
				this.loadNotifiy.IsVisible = true;

				var viewModel = this.BindingContext as ToAndByUserTasksVM;
				if (viewModel != null)
				{
					 await viewModel.LoadCommentTasksByUser();
				
					this.loadNotifiy.IsRunning = false;
					this.loadNotifiy.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				this.loadNotifiy.IsRunning = false;
				this.loadNotifiy.IsVisible = false;
				await((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Passes the raw, unrounded slider value, and only when bound to a
		/// ShowTaskDetialsViewModel.
		/// </summary>
		private void slider_ValueChanged_1(object sender, ValueChangedEventArgs e)
		{
			var viewmodle = this.BindingContext as ShowTaskDetialsViewModel;
			if (viewmodle != null)
			{
				viewmodle.Ameter = (float)((Slider)sender).Value;
			}
		}

	    void SessionsList_Refreshing(object sender, EventArgs e)
		{
			Comments();
			// Comments is not awaited, so refreshing stops before loading ends.
			if (SessionsList.IsRefreshing)
			{
				SessionsList.EndRefresh(); // Notify the control to stop refreshing
			}
		}
	}
}

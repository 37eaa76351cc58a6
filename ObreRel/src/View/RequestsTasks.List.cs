/*
 * Sets up the request list page: the constructor gives the LangDataSelector resource one item
 * template per language, and pull-to-refresh only hides the loading indicator and clears the view
 * model's RefreshingMyReq flag.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.Model;
using ObreRel.ViewModel;
using ObreRel.Services;

namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RequestsTasks : ContentPage
    {
        public RequestsTasks()
		{	
			InitializeComponent ();
            // InitializeComponent must run first, because the selector is read from the resources
            // it loads.
            var selector = (ObreRel.UiCustom.LangDataSelector)Resources["LangDataSelector"];
            selector.English = new DataTemplate(CreateRequestCell);
            selector.Arabic = CreateRequestItemTemplate();
        }

        private void RequestList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        private void RequestList_Refreshing(object sender, EventArgs e)
        {
            loadNotifiy.IsVisible = false;
            loadNotifiy.IsRunning = false;

            (BindingContext as ToAndByUserTasksVM).RefreshingMyReq = false;
            

        }

    }
}

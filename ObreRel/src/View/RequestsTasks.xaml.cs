/*
 * Holds the page's shared SQLite data source and the popup menu; the button shows Popup for the
 * tapped view, and nothing happens while Popup is unset.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObreRel.View
{
	public partial class RequestsTasks : ContentPage
	{
        public Xam.Plugin.PopupMenu Popup;
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        private void Button_Clicked(object sender, EventArgs e)
        {
            Popup?.ShowPopup(sender as Xamarin.Forms.View);
        }
    }
}

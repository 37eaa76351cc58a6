/*
 * Stands in for the Xam.Plugin.PopupMenu package (Xam.Plugin.PopupMenu). The desktop has no
 * anchored menu: ShowPopup shows the items as an action sheet on the page holding the view.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xam.Plugin
{
    public class PopupMenu
    {
        public IList<string> ItemsSource { get; set; }

        public async void ShowPopup(View sender)
        {
            Element e = sender;
            while (e != null && !(e is Page))
                e = e.Parent;
            var page = (Page)e ?? Application.Current?.MainPage;
            if (page == null || ItemsSource == null)
                return;
            await page.DisplayActionSheet(null, "Cancel", null, ItemsSource.ToArray());
        }
    }
}

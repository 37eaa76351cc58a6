/*
 * Stands in for the Xam.Plugin.PopupMenu package (Xam.Plugin.PopupMenu). The app gives the menu
 * no items, so ShowPopup has nothing to show.
 */
using Xamarin.Forms;

namespace Xam.Plugin
{
    public class PopupMenu
    {
        public void ShowPopup(View sender)
        {
        }
    }
}

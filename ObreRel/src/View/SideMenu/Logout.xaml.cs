/*
 * Defines a Logout page that has no content or behavior of its own.
 */
using Xamarin.Forms;

namespace ObreRel.View.SideMenu
{
    public class Logout : ContentPage
    {
        public Logout()
        {
        }
    }
}

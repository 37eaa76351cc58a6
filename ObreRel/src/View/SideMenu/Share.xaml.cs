/*
 * Declares an empty side-menu page with no content or behavior.
 */
using Xamarin.Forms;

namespace ObreRel.View.SideMenu {
	public class Share : ContentPage {
		public Share ()
		{
		}
	}
}

/*
 * Builds the contact row cell from its XAML layout.
 */
using System;

using Xamarin.Forms;

namespace ObreRel.ViewCells
{
	public partial class ServerCell : ViewCell
	{
		public ServerCell()
		{
			InitializeComponent();
			// View exists only after InitializeComponent, so this subscription must follow it.
			View.BindingContextChanged += View_BindingContextChanged;
		}

		private void View_BindingContextChanged(object sender, EventArgs e)
		{
		}
		
	}
}

/*
 * Builds the test page from its XAML, holding a contact list, a text field and a data source read
 * once from a static member.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using ObreRel.Model;
using ObreRel.SQLite;

namespace ObreRel.ViewCells
{
	public partial class TestList : ContentPage
	{
		List<UserContact> Contact;
		string contactp;
		readonly SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
		public TestList()
		{
			InitializeComponent();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();

		}

	}
}

/*
 * Defines a popup page that closes itself, with animation, when its done button is clicked, plus a
 * one-way binding converter that turns hex color strings into Xamarin.Forms colors.
 */
using System;
using Rg.Plugins.Popup.Pages;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.UiCustom
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RejectedMessage : PopupPage{
        int ID;

        public RejectedMessage()
        {
            InitializeComponent();
        
            Load();
        }

        void done_Clicked(object sender, EventArgs e)
        {
            // Pops the topmost popup with animation without awaiting it.
            Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
        public async void Load()
        {
            try
            {
                var viewmodel = BindingContext as ToAndByUserTasksVM;
            }
            catch (Exception e)
            {
            }       
        }
    }

	public class StringToColorConverter:IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only string values are parsed as hex; null or any other type falls back to black.
			if (value is string && (string)value != null)
			{
				return Color.FromHex((string)value);
			}
			else
			{
				return Color.Black;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

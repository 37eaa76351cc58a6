namespace ObreRel.View
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[Xamarin.Forms.Xaml.XamlFilePath("View\\RequestsTasks.xaml")]
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class RequestsTasks : global::Xamarin.Forms.ContentPage
	{
	}
}

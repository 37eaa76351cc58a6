/*
 * Code-behind for a page whose controls and bindings all come from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ObreRel.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewCommentAndReviewPage : ContentPage
    {
        public AddNewCommentAndReviewPage()
        {
            // Builds the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}

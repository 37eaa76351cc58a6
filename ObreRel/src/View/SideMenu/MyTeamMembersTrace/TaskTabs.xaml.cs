/*
 * Builds a tabbed page whose three tabs (details, to-do and attachments) are added in code before
 * the XAML is loaded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.SideMenu.MyTeamMembersTrace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskTabs : TabbedPage
    {
        public TaskTabs()
        {
            // Only Android and iOS get tabs, in the same order on both; on any other platform the
            // page has no children.
            if (Device.OS == TargetPlatform.Android)
            {
                this.Children.Add(new Details() { Icon = "detailsttask.png" });
                this.Children.Add(new ToDo() { Icon = "todo.png" });
                this.Children.Add(new AttachmentsTaskPages() { Icon = "files.png" });
            }
            else if(Device.OS == TargetPlatform.iOS)
            {
                this.Children.Add(new Details());
                this.Children.Add(new ToDo());
                this.Children.Add(new AttachmentsTaskPages());
            }

            // Loads the XAML, which declares no child pages and only sets the title, so the tabs
            // added above stay.
            InitializeComponent();
        }
    }
}

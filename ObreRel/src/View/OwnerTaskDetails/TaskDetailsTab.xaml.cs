/*
 * Builds a tabbed screen of task details, to-do items and attachments, setting tab icons and
 * titles per platform in code before the XAML sets the page title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.View;

namespace ObreRel.View.OwnerTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsTab : TabbedPage
    {
        public TaskDetailsTab()
        {
            // Platforms other than Android and iOS match neither branch and get no tabs.
            if (Device.OS == TargetPlatform.Android)
            {
                Children.Add(new CurrentTaskDetails { Icon = "detailsttask.png" });
                Children.Add(new ToDoCurrentTaskDetails { Title = "ToDo", Icon = "todo.png" });
                Children.Add(new AttachmentsTaskPages { Icon = "files.png" });
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                Children.Add(new CurrentTaskDetails());
                Children.Add(new ToDoCurrentTaskDetails());
                Children.Add(new AttachmentsTaskPages());
            }
            // Runs after the pages are added; the XAML only sets the title, so the tabs stay.
            InitializeComponent();
        }

    }
}

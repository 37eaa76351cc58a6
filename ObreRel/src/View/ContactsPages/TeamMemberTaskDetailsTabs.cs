/*
 * Builds a four-tab task screen whose tabs depend on the runtime platform, then prepares a chat
 * toolbar item whose click opens a new chat page; the XAML only sets the page title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ContactsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMemberTaskDetailsTabs : TabbedPage
    {
        ToolbarItem Chat;
        public TeamMemberTaskDetailsTabs()
        {
            // Only Android and iOS get tabs; on any other platform the page is left with no
            // children.
            if (Device.OS == TargetPlatform.Android)
            {
                Children.Add(new TeamMemberTaskDetails() { Icon = "detailsttask.png" });
                Children.Add(new ToDoTeamMember() { Icon = "todo.png" });
                Children.Add(new ChatPageForTaskSent() { Icon = "comments.png" });
                Children.Add(new AttachmentsTaskPages() { Icon = "files.png" });
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                Children.Add(new TeamMemberTaskDetails());
                Children.Add(new ToDoTeamMember());
                Children.Add(new ChatPageForTaskSent());
                Children.Add(new AttachmentsTaskPages());
            }
            InitializeComponent();
            Chat = new ToolbarItem
            {
                Text = "Chat",
                Icon = "chattask.png"
            };
            // Each click pushes a new ChatPageForTaskSent instance, separate from the one shown in
            // the third tab.
            Chat.Clicked += (sender, e) =>
            {
                Navigation.PushAsync(new ChatPageForTaskSent());
            };


        }
    }
}

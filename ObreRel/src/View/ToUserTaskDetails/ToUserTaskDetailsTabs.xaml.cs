/*
 * Fills the tab pages in the constructor, choosing by platform, then prepares a Chat toolbar item
 * whose click handler opens a fresh discussion page on the navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ToUserTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToUserTaskDetailsTabs : TabbedPage
    {
        ToolbarItem Chat;
        public ToUserTaskDetailsTabs()
        {
            // The branches add the same four pages in the same order and differ only in icons; on
            // a platform other than iOS or Android, no tabs are added.
            if (Device.OS==TargetPlatform.iOS)
            {
                Children.Add(new ToUserCurrentTaskDetails { Icon = "detailsttask.png" });
                Children.Add(new ToDoCurrentTaskDetailsToUser() {  Icon = "todo.png" });
                Children.Add(new ChatPageForTaskInbox { Icon = "comments.png" });
                Children.Add(new AttachmentsTaskPages() {  Icon = "files.png" });
            }
            else if (Device.OS==TargetPlatform.Android)
            {
                Children.Add(new ToUserCurrentTaskDetails());
                Children.Add(new ToDoCurrentTaskDetailsToUser());
                Children.Add(new ChatPageForTaskInbox());
                Children.Add(new AttachmentsTaskPages());
            }
            
            InitializeComponent();
            Chat = new ToolbarItem { Text = "Chat", Icon = "chattask.png" };
            Chat.Clicked += (sender, e) =>
            {
                // Each click creates a new page instance, separate from the discussion tab's own
                // instance.
                Navigation.PushAsync(new ChatPageForTaskInbox());
            };
        }
    }
}

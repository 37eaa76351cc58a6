/*
 * Builds the tabbed page for creating a task: four tabs are added in a fixed order (details, team
 * members, to-do, attachments), then the markup is loaded, which binds a Save toolbar command to
 * the page's view model. It also creates a shared REST helper and maps attachment option labels to
 * codes.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace ObreRel.View.NewTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNewTask : TabbedPage
    {
        ToolbarItem Net = null;

        MediaFile _mediaFile;
        /// <summary>
        /// Static, so each new page replaces the instance that every reader of AddNewTask.WScaller
        /// sees.
        /// </summary>
        public static Helper.MRestService WScaller;
        //For Action
        Dictionary<string, int> AttachList;
        string selectedAttach;
        int key;
        int GroupID;

        public AddNewTask()
        {
            ViewModel.NewTaskViewModel.ResetForm();
            // Only iOS tabs get icons; on platforms other than iOS and Android no tabs are added.
            if (Device.OS == TargetPlatform.iOS)
            {
                this.Children.Add(new NewTaskDetails { Icon ="detailsttask.png" });
                this.Children.Add(new ChooseTeamMember() { Icon = "user.png" });
                this.Children.Add(new NewTaskTodo() { Icon = "todo.png" });
                this.Children.Add(new AtachmentsPage() { Icon = "files.png" });
            }
           
           else if (Device.OS == TargetPlatform.Android)
            {
                this.Children.Add(new NewTaskDetails());
                this.Children.Add(new ChooseTeamMember());
                this.Children.Add(new NewTaskTodo());
                this.Children.Add(new AtachmentsPage());
            }
            InitializeComponent();
            WScaller = new Helper.MRestService();
            // Maps the option label to its numeric code, e.g. "Capture Image" gives 1.
            AttachList=new Dictionary<string, int>
               {
                    {"Attach File", 0 },
                    {"Capture Image", 1}
                };  
        }
    }
}

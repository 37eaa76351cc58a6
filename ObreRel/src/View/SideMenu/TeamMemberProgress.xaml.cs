/*
 * Builds a read-only page showing one team member's name, position, photo and progress figures,
 * each label prefixed with a localized caption from AppResources. The photo arrives as a Base64
 * string and is decoded into a stream. When the current language is Arabic, the three progress
 * labels are aligned to the end and given a right margin.
 */
using System;
using ObreRel.Helpers;
using ImageCircle.Forms.Plugin.Abstractions;
using ObreRel.ViewModel;
using Xamarin.Forms;
using ObreRel.View.SideMenu;
using System.IO;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter;
using Plugin.Multilingual;

namespace ObreRel.View.SideMenu
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TeamMemberProgress : ContentPage
    {
        /// <summary>
        /// All values arrive as preformatted strings; TotalProg gets a percent sign appended, so
        /// "75" displays as the caption followed by "75%".
        /// </summary>
        public TeamMemberProgress(string name, string title, string Img , string tasksinDanger , string TotalProg,string tasks , string members )
        {
   
            InitializeComponent();
            Name.Text = name;
            Title.Text = AppResources.Position+title;
            // The Base64 decode runs inside the stream factory, so it happens when the image
            // loads; a malformed string then throws FormatException.
            img.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(Img)));
            TasksinDanger.Text = AppResources.Danger +tasksinDanger;
            TotalProgress.Text = AppResources.TotalProg +TotalProg + "%"; ;
            noOfTasks.Text =AppResources.NoTasks + tasks;
            noOfTeam.Text = AppResources.MembersNumber+ members;
            var culture = CrossMultilingual.Current.CurrentCultureInfo;
            // Only the two-letter language code is compared, so any Arabic regional culture
            // qualifies, such as ar-SA or ar-EG.
            if (culture.TwoLetterISOLanguageName.Equals("ar"))
            {
                TotalProgress.HorizontalOptions = LayoutOptions.End;
                noOfTasks.HorizontalOptions = LayoutOptions.End;
                TasksinDanger.HorizontalOptions = LayoutOptions.End;
                TotalProgress.Text = AppResources.TotalProg + TotalProg + "%";
                // Thickness takes left, top, right, bottom, so this adds 10 units only on the
                // right side.
                TotalProgress.Margin=new Thickness(0,0,10,0);
                noOfTasks.Margin = new Thickness(0,0,10,0);
                TasksinDanger.Margin = new Thickness(0,0,10,0);
            }
        }
    }
}

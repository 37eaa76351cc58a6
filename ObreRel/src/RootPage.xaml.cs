/*
 * Builds the app's master-detail shell: a side menu whose header shows the signed-in user's names
 * and pictures, with a list of entries that each name a page type. The constructor fills the
 * header from the locally stored mobile user, or shows bundled images when no data is stored, and
 * then binds the menu list. Tapping an entry either swaps the Detail page for a new instance of
 * that type or, for the Logout and Share entries, runs a sign-out or share routine instead. The
 * shared SQLite data source singleton held in `sql` is used for both reading the user and clearing
 * stored data, and `ChangePic` lets other code refresh the header afterwards.
 */
using Plugin.Multilingual;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Com.OneSignal;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.View;
using ObreRel.View.SideMenu;
using ObreRel.View.SideMenu.MyTeamMembersTrace;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPage : MasterDetailPage
    {
        /// <summary>
        /// Holds the data source singleton; the logout handlers reassign it to the same singleton,
        /// and `share` reads the current user's member code through it.
        /// </summary>
        private SQlLiteDataSource sql;

        /// <summary>
        /// Bound to `navigationList` at the end of the constructor; each entry's `TargetType`
        /// decides what tapping it does.
        /// </summary>
        public List<MenuList> menuList { get; set; }

        /// <summary>
        /// Header setup sits inside the try, but the menu is built after the catch, so a header
        /// failure still leaves a working menu.
        /// </summary>
        public RootPage()
        {
            try
            {


                InitializeComponent();
                sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                // In landscape the menu stays beside the detail page; in portrait it opens as a
                // flyout.
                MasterBehavior = MasterBehavior.SplitOnLandscape;


                {
                    NavigationPage.SetHasNavigationBar(this, false);


                    SQlLiteDataSource dt = SQlLiteDataSource.SQlLiteDataSourceTon;
                    SQlLiteMobileUser sqluser = Utilities.SQlLiteMobileUser;
                    // With no stored data the header only gets bundled images and its labels are
                    // not set.
                    if (dt.EmptyData())
                    {
                        image.Source = "piclogo.jpg";
                        comp.Source = "tmlogo.png";
                    }
                    else
                    {
                        cmpName.Text = AppResources.CompanyName + sqluser.CompanyEnName;
                        Memebercode.Text = AppResources.Memebercode + sqluser.MemberCode;
                        username.Text = AppResources.UserName + sqluser.EnName;


                        // Account type 1 gets owner and company pictures, owner name and company
                        // code, and only this branch makes `cmpName` visible; the member code
                        // label set above is overwritten here.
                        if (sqluser.AccountType.Value == 1)
                        {
                            // The Base64 picture is decoded inside the factory, so a new stream is
                            // built whenever the image source asks for one.
                            image.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(sqluser.OwnerPic)));
                            comp.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(sqluser.companyPic)));
                            cmpName.IsVisible = true;
                            Memebercode.Text = AppResources.CompanyCode + sqluser.MemberCode;
                            username.Text = AppResources.OwnerName + sqluser.OwnerName;

                        }
                        else
                        {
                            image.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(sqluser.Logo)));
                            comp.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(sqluser.companyPic)));
                        }
                    }


                }

                // Tapping the avatar opens the profile page modally.
                TapGestureRecognizer editprofiletap = new TapGestureRecognizer();
                editprofiletap.Tapped += Editprofiletap_Tapped;
                image.GestureRecognizers.Add(editprofiletap);


                CultureInfo cul = CrossMultilingual.Current.CurrentCultureInfo;

                // For Arabic the code and name labels are pushed to the end side of their layout.
                if (cul.TwoLetterISOLanguageName.Equals("ar"))
                {
                    Memebercode.HorizontalOptions = LayoutOptions.End;
                    username.HorizontalOptions = LayoutOptions.End;
                }



                // The version label is set only for iOS and Android; other platforms get no text
                // from this code.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    version.Text = "Version 1.8.0";
                }
                else if (Device.RuntimePlatform.Equals("Android"))
                {
                    
                    version.Text = "Version 3.6";
                }

            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the constructor goes on to build the menu straight
                // away.
                DisplayAlert("Task Manager", ex.Message, "OK");
            }
            menuList = new List<MenuList>();


            var home = new MenuList
            {
                Title = AppResources.Home,
                Icon = "home.png",
                TargetType = typeof(TappedHomeScreen)
            };

            var TeamMember = new MenuList
            {
                Title = AppResources.TeamMember,
                Icon = "team.png",
                TargetType = typeof(MyTeamMembers)
            };

            var MyTeamTask = new MenuList
            {
                Title = AppResources.MyTeamTasks,
                Icon = "myteamtask.png",
                TargetType = typeof(MyTeamMembersTasks)
            };

            var MyPerformance = new MenuList
            {
                Title = AppResources.MyPerformance,
                Icon = "performance.png",
                TargetType = typeof(MyPerformance)
            };

            var language = new MenuList
            {
                Title = AppResources.Language,
                Icon = "lang.ico",
                TargetType = typeof(LanguagePage)
            };

            var qrcode = new MenuList
            {
                Title = AppResources.TaskManagerWeb,
                Icon = "qrcode.png",
                TargetType = typeof(TaskManagerWeb)
            };

            var share = new MenuList
            {
                Title = AppResources.Share,
                Icon = "ic_share_black.png",
                TargetType = typeof(Share)
            };



            var logout = new MenuList
            {
                Title = AppResources.Logout,
                Icon = "logout.png",
                TargetType = typeof(Logout)
            };

            var about = new MenuList
            {
                Title = AppResources.About,
                Icon = "info2.png",
                TargetType = typeof(About)
            };
            // The order of these `Add` calls is the order the entries appear in the menu.
            menuList.Add(home);

            menuList.Add(TeamMember);
            menuList.Add(MyTeamTask);
            menuList.Add(MyPerformance);

            menuList.Add(language);

            menuList.Add(qrcode);

            menuList.Add(share);

            menuList.Add(about);
            menuList.Add(logout);

            navigationList.ItemsSource = menuList;
        }

        private void Editprofiletap_Tapped(object sender, EventArgs e)
        {
            // Not awaited; the handler returns before the modal page is shown.
            Navigation.PushModalAsync(new ProfilePage());
        }

        /// <summary>
        /// Refreshes the header from new values, but the account type is read from the stored user
        /// rather than passed in. Type 1 updates the company name; any other type updates the
        /// member code. The user name and both pictures are always replaced.
        /// </summary>
        public void ChangePic(string logo, string cmbcode, string memcode, string name, string compPic, string companyName)
        {

            SQlLiteMobileUser sqluser = Utilities.SQlLiteMobileUser; 
            image.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(logo)));
            comp.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(compPic)));
             
                username.Text = AppResources.UserName + name;
                if (sqluser.AccountType.Value==1)
                {
                    cmpName.Text = AppResources.CompanyName + companyName;
                }
                else
                {
                    Memebercode.Text = AppResources.Memebercode + memcode;
                }

        }

        private void ManagmentBtn_Clicked(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Returns silently where sharing is unsupported; otherwise sends an invitation that
        /// contains the stored user's member code.
        /// </summary>
        private void share()
        {
            if (!CrossShare.IsSupported)
                return;

            IShare share = CrossShare.Current;

            ShareMessage message = new ShareMessage()
            {
                Title = "Task Managar invitation",
                Text = $"please use this Managar Code {sql.GetSQlLiteMobileUser().MemberCode} to join our Staff",
                Url = "https://play.google.com/store/apps/details?id=com.example.taskmanager\n\nApple Store:\nhttps://itunes.apple.com/us/app/task-manager/id0000000000?mt=8"
            };

            // The share is started without any options and its task is not awaited.
            share.Share(message, null);
        }
        /// <summary>
        /// Asks for confirmation, removes the push-notification phone tag, clears the stored user
        /// and restarts at `MainPage`. Unlike the menu Logout entry, it does not clear the platform
        /// data tables.
        /// </summary>
        private async void logoutbtn_Clicked(object sender, EventArgs e)
        {
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            bool answer = await DisplayAlert("Exit", "Do you wan't to exit the App?", "Yes", "No");

            if (answer)
            {

                SQlLiteMobileUser sqluser = sql.GetSQlLiteMobileUser();

                OneSignal.Current.DeleteTag("PhoneNumber");

                sql.ClearMobileuser(sqluser);
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }

        /// <summary>
        /// Handles taps on menu entries. A null item does nothing and leaves the menu open.
        /// </summary>
        async void navigationDrawerList_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            if (e.Item == null)
                return;

            Type page = ((MenuList)e.Item).TargetType;

            // Nothing is rebuilt when the Detail page's runtime type already equals the entry's
            // target type.
            if (Detail.GetType() != page)
            {

                // Logout and Share are matched by type name and are never created as pages.
                if (page.Name.Equals("Logout"))
                {
                    sql = SQlLiteDataSource.SQlLiteDataSourceTon;
                    bool answer = await DisplayAlert("Exit", "Do you wan't to exit the App?", "Yes", "No");

                    if (answer)
                    {

                        SQlLiteMobileUser sqluser = sql.GetSQlLiteMobileUser();

                        OneSignal.Current.DeleteTag("PhoneNumber");
                        // Any failure while clearing stored data is swallowed, so the user is
                        // still sent back to `MainPage`.
                        try
                        {
                            sql.ClearMobileuser(sqluser);

                            // iOS clears only the iOS data; every other platform clears both the
                            // Android and the iOS data.
                            if (Device.RuntimePlatform.Equals("iOS"))
                            {
                                sql.ClearDataiOS();
                            }
                            else
                            {
                                sql.ClearDataAdroid();
                                sql.ClearDataiOS();
                            }
                            
                           

                        }
                        catch (Exception)
                        {

                        }
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    }
                }
                else if (page.Name.Equals("Share"))
                {
                    share();
                }
                else
                {
                    // The target type needs a parameterless constructor. Each selection builds a
                    // fresh page wrapped in its own `NavigationPage`.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(page));

                }

            }



            // Closes the flyout after any non-null tap, including Share and a cancelled logout.
            IsPresented = false;
        }


    }
}

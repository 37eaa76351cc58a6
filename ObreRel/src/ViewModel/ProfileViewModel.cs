/*
 * Backs the profile screen: it exposes bindable properties that raise PropertyChanged and commands
 * that the constructor wires to private handlers. LoadDataAsync fills the fields from
 * ProfileDS.GetProfile and falls back to the cached SQLite user when the server returns null.
 * Loadstatistic fills the subscription labels. The update commands check connectivity and the
 * email, send the fields through ProfileDS, reload, show the server's message, write the changes
 * to the cached user through the shared sql singleton, refresh the root page's header through
 * ChangePic, and pop the page. Static fields (PacID, ContID, CatID, NoEmp, IsDailyReport, comppic,
 * ownerpic) are shared by every instance, so loads must run before the commands that read them.
 */
using Microsoft.AppCenter.Analytics;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    /// <summary>
    /// Every setter raises PropertyChanged without comparing old and new values, so assigning the
    /// same value still refreshes the bindings. Every alert and navigation call goes through
    /// RootPage.Detail. The page comes from App.CustomePage when that is non-null, otherwise from
    /// App.Current.MainPage; the cast throws if that page is not a RootPage, and the surrounding
    /// catch shows that error as an alert.
    /// </summary>
    public class ProfileViewModel : INotifyPropertyChanged
    {
    
        /// <summary>
        /// IsVisible and IsLoading form the busy pair for the change-password panel. UIsVisible and
        /// UIsLoading form a separate pair that the camera, update and order flows toggle.
        /// </summary>
        private bool isLoading;
        private bool uisLoading;
        private string compnameAr;
        private string compnameEn;
        private string name;
        private string email;
        private string hremail;
        private string ownername;
        private string jobTitleStr;
        private string picOrLogo;
        /// <summary>
        /// Static and shared by all instances; nothing in this class assigns it. The constructor
        /// copies it into Companylogo, ApplyUpdateCompany sends it to the server and stores it as
        /// the cached user's companyPic.
        /// </summary>
        public static string comppic;
        private string companylogo;
        /// <summary>
        /// Static and not assigned in this class. The constructor seeds PicOrLogoBase64 from it,
        /// and ApplyUpdateProfile sends it as the picture and stores it as the cached user's Logo.
        /// </summary>
        public static string ownerpic;
        private string picOrLogoBase64;
        private string oldPassowrd;
        private string newPass;
        private string retypePass;
        private bool isComapny;
        private bool isVisible;
        private bool uisVisible;
        /// <summary>
        /// LoadDataAsync fills these from the profile; ApplyUpdateCompany and ApplyOrderRequest
        /// read them. Each nullable source value becomes 0 when null. Because they are static,
        /// values from an earlier screen instance persist until the next load.
        /// </summary>
        public static int PacID;
        public static int ContID;
        public static int CatID;
        public static int NoEmp;
        public static bool IsDailyReport;
        /// <summary>
        /// This class only ever resets it to false, after a package request succeeds.
        /// </summary>
        public static bool isView = false;
        private string totalUserNo;
        private string remainUserNo;
        private string usedeUserNo;
        private string startDate;
        private string endDate;
        private string remainDays;
        private string noOfUsers;
        private string notes;
        /// <summary>
        /// Holds the reference that Utilities.SQlLiteMobileUser had when the instance was created.
        /// The LoadDataAsync fallback and ApplyOrderRequest read this reference, while the
        /// change-password and update handlers read Utilities.SQlLiteMobileUser again each time.
        /// </summary>
        public SQlLiteMobileUser sqluser = Utilities.SQlLiteMobileUser;
        /// <summary>
        /// Copying the statics here means the screen starts with whatever pictures were set before
        /// this instance was built.
        /// </summary>
        public ProfileViewModel()
        {
            ChangePassword = new Command(ApplyChangePassword);
            GetPicFromCamera = new Command(ApplyGetPicFromCamera);
            GetPicFromGallery = new Command(ApplyGetPicFromGallery);
            UpdateProfile = new Command(ApplyUpdateProfile);
            DispalyChangePassword = new Command(ApplyDispalyChangePassword);
            BackToProfile = new Command(ApplyBackToProfile);
            UpdateCompany = new Command(ApplyUpdateCompany);
            PicOrLogoBase64 = ownerpic;
            Companylogo = comppic;
            OrderRequest = new Command(ApplyOrderRequest);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the delegate to a local first keeps a listener that unsubscribes between the
        /// null check and the call from causing a null dereference. Setters pass their names
        /// explicitly, so the CallerMemberName default is not relied on here.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }
        public bool UIsLoading
        {
            get { return uisLoading; }
            set
            {
                uisLoading = value;
                this.OnPropertyChanged("UIsLoading");
            }
        }
        public string CompnameAr
        {
            get { return compnameAr; }
            set
            {
                compnameAr = value;
                this.OnPropertyChanged("CompnameAr");
            }
        }
        public string CompnameEn
        {
            get { return compnameEn; }
            set
            {
                compnameEn = value;
                this.OnPropertyChanged("CompnameEn");
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                this.OnPropertyChanged("Name");
            }
        }
        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                this.OnPropertyChanged("Email");
            }
        }
        public string HREmail
        {
            get { return hremail; }
            set
            {
                hremail = value;
                this.OnPropertyChanged("HREmail");
            }
        }
        public string OwnerName
        {
            get { return ownername; }
            set
            {
                ownername = value;
                this.OnPropertyChanged("OwnerName");
            }
        }
        public string JobTitleStr
        {
            get { return jobTitleStr; }
            set
            {
                jobTitleStr = value;
                this.OnPropertyChanged("JobTitleStr");
            }
        }
        public string PicOrLogo
        {
            get { return picOrLogo; }
            set
            {
                picOrLogo = value;
                this.OnPropertyChanged("PicOrLogo");
            }
        }
        public string Companylogo
        {
            get { return companylogo; }
            set
            {
                companylogo = value;
                this.OnPropertyChanged("Companylogo");
            }
        }
        /// <summary>
        /// Holds the Base64 text of the last photo taken or picked. PicOrLogo holds the path or
        /// value the image binds to for display.
        /// </summary>
        public string PicOrLogoBase64
        {
            get { return picOrLogoBase64; }
            set
            {
                picOrLogoBase64 = value;
                this.OnPropertyChanged("PicOrLogoBase64");
            }
        }

        /// <summary>
        /// Compared against the cached user's StrPassword before anything is sent to the server.
        /// </summary>
        public string OldPassowrd
        {
            get { return oldPassowrd; }
            set
            {
                oldPassowrd = value;
                this.OnPropertyChanged("OldPassowrd");
            }
        }
        public string NewPass
        {
            get { return newPass; }
            set
            {
                newPass = value;
                this.OnPropertyChanged("NewPass");
            }
        }
        public string RetypePass
        {
            get { return retypePass; }
            set
            {
                retypePass = value;
                this.OnPropertyChanged("RetypePass");
            }
        }
        public bool IsComapny
        {
            get { return isComapny; }
            set
            {
                isComapny = value;
                this.OnPropertyChanged("IsComapny");
            }
        }
        /// <summary>
        /// Shows the change-password panel: DispalyChangePassword sets it true, while BackToProfile
        /// and a successful change set it false.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }
        public bool UIsVisible
        {
            get { return uisVisible; }
            set
            {
                uisVisible = value;
                this.OnPropertyChanged("UIsVisible");
            }
        }
        public ICommand ChangePassword { private set; get; }

        /// <summary>
        /// Runs two local checks before any network call. First, the old password must equal the
        /// cached one. Second, the new password and its confirmation must match. Only then does it
        /// call ProfileDS.ChangePassword and show the returned text. After that, the cached user's
        /// password is replaced and persisted when the server accepted it. Any exception, including a
        /// null OldPassowrd reaching Equals, ends in the catch and is shown as an alert.
        /// </summary>
        private async void ApplyChangePassword(object obj = null)
        {
            try
            {
                ProfileDS profileDs = new ProfileDS();
                IsVisible = true;
                IsLoading = true;
                var user = Utilities.SQlLiteMobileUser;
                // string.Equals is an ordinal, case-sensitive comparison, so "abc" and "ABC" count
                // as different passwords.
                if (OldPassowrd.Equals(user.StrPassword) == false)
                {
                    IsLoading = false;
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Opps sorry the old password is incorrect", "Ok");
                    return;
                }
                if (NewPass != RetypePass)
                {
                    IsLoading = false;
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "New Password not match the confirm password", "Ok");
                    return;
                }
                // The server replies with a message string, which is shown to the user word for
                // word.
                var s = await profileDs.ChangePassword(NewPass, OldPassowrd);
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", s, "Ok");
                // Updating the cached password means the next change compares the old password
                // against this new value. Without UpdateMobileuser, the change would be lost when
                // the app restarts.
                if (profileDs.fullresult.Success)
                {
                    user.StrPassword = NewPass;
                    sql.UpdateMobileuser(user);
                }
                IsVisible = false;
                IsLoading = false;
                user = null;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        public ICommand BackToProfile
        {
            private set;
            get;
        }

        /// <summary>
        /// Only hides the panel; the typed password fields keep their values.
        /// </summary>
        private void ApplyBackToProfile(object obj = null)
        {
            IsVisible = false;
        }

        public ICommand GetPicFromCamera { private set; get; }
        /// <summary>
        /// Returns early with an alert when the device has no camera or cannot take photos.
        /// Otherwise it shows the busy overlay around the capture. A null MediaFile, as when the
        /// user cancels, leaves both picture properties as they were.
        /// </summary>
        private async void ApplyGetPicFromCamera(object obj = null)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("No Camera", ":( No camera avaialble.", "OK");
                    return;
                }
                UIsVisible = true;
                UIsLoading = true;
                // Saves the photo as profile.jpg in the named directory, at small size and
                // compression quality 60, which keeps the Base64 payload short.
                MediaFile mediafile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "TrustTaskManger",
                    Name = "profile.jpg",
                    CompressionQuality = 60,
                    PhotoSize = PhotoSize.Small
                });
                if (mediafile != null)
                {
                    // The file path drives the on-screen image, and the Base64 text of the same
                    // bytes is what can be uploaded.
                    PicOrLogo = mediafile.Path;
                    Stream stream = mediafile.GetStream();
                    // The buffer is sized from stream.Length, so the stream must report its
                    // length. The cast to int limits a single read to int.MaxValue bytes.
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    PicOrLogoBase64 = Convert.ToBase64String(bytes);
                    stream.Dispose();
                }
                UIsVisible = false;
                UIsLoading = false;
            }
            catch (Exception ex)
            {
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
       
        public ICommand GetPicFromGallery { private set; get; }
        /// <summary>
        /// Unlike the camera path, it shows no busy overlay and does nothing at all when picking is
        /// unsupported. MaxWidthHeight 100 caps the picked image's larger side at 100 pixels, on
        /// top of the small size and quality 60.
        /// </summary>
        private async void ApplyGetPicFromGallery(object obj = null)
        {
            try
            {
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    MediaFile mediafile = await CrossMedia.Current.PickPhotoAsync(
                        new PickMediaOptions
                        {
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                            CompressionQuality = 60,
                            MaxWidthHeight = 100
                        });
                    if (mediafile != null)
                    {
                        PicOrLogo = mediafile.Path;
                        Stream stream = mediafile.GetStream();
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        PicOrLogoBase64 = Convert.ToBase64String(bytes);
                        stream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        public ICommand UpdateProfile { private set; get; }
        /// <summary>
        /// The steps run in a fixed order: connectivity check, email check, server update, reload
        /// from the server, alert, cache update, header refresh, and finally the page is popped.
        /// Name is written to both ArName and EnName in the cache, and JobTitleStr is stored as the
        /// job title; the picture (and name) is the owner's OwnerPic (OwnerName), another account's Logo.
        /// </summary>
        private async void ApplyUpdateProfile(object obj = null)
        {
            try

            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    ProfileDS profileDs = new ProfileDS();
                    if (!Utilities.ValidateEmail(this.Email)) {
                        await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Please enter correct email formate \n  يرجى إدخال بريدك الإلكتروني بشكل صحيح أولاً ", "ok");
                        return;
                    }
                    UIsVisible = true;
                    UIsLoading = true;
                    // The picture sent is the static ownerpic, not the Base64 held by
                    // PicOrLogoBase64.
                    var s = await profileDs.UpdateProfile(Name, JobTitleStr, ownerpic,Email);
                    // The reload comes before the alert, so the fields already show the server's
                    // values when the message appears.
                    await LoadDataAsync();
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", s, "Ok");
                    var user = Utilities.SQlLiteMobileUser;
                    user.ArName = Name;
                    user.JobTitleStr = JobTitleStr;
                    if (user.AccountType == 1) { user.OwnerPic = ownerpic; user.OwnerName = Name; } else
                    user.Logo = ownerpic;
                    user.EnName = Name;
                    user.Email = Email;
                    sql.UpdateMobileuser(user);
                    // AccountType.Value throws when AccountType is null, and the catch turns that
                    // into an alert. For type 1, OwnerPic is passed as the personal picture and
                    // Logo as the company picture; for other types, Logo is passed as the personal
                    // picture and companyPic as the company picture. This matches how
                    // LoadDataAsync assigns PicOrLogo.
                    if (user.AccountType.Value == 1) {

                        ((RootPage)(App.CustomePage ?? App.Current.MainPage)).ChangePic(user.OwnerPic, user.CompanyCode, user.MemberCode, user.EnName, user.Logo, user.CompanyEnName);
                    }
                    else
                    {
                        ((RootPage)(App.CustomePage ?? App.Current.MainPage)).ChangePic(user.Logo, user.CompanyCode, user.MemberCode, user.EnName, user.companyPic, user.CompanyEnName);
                    }
                    UIsVisible = false;
                    UIsLoading = false;
                    // Leaves the edit page once the cache and header are updated.
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.PopModalAsync();
                    
                }
                else
                {
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Internet connection", "OK");
                    
                    return;
                }
            }
            catch (Exception ex)
            {
                UIsVisible = false;
                UIsLoading = false;
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        public ICommand DispalyChangePassword
        {
            private set;
            get;
        }
        private void ApplyDispalyChangePassword(object obj = null)
        {
            IsVisible = true;
        }

        /// <summary>
        /// Only element 0 of the returned profile is read, so a non-null but empty result fails on
        /// indexing and is rethrown. A null result switches to the cached SQLite user. The
        /// assignments run on the main thread, as PropertyChanged updates the bound controls.
        /// </summary>
        public async Task LoadDataAsync()
        {
            try {
                var profile = await new ProfileDS().GetProfile();
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    if (profile != null)
                    {
                        Name = profile[0].EnName;
                        CompnameEn = profile[0].CompanyEnName;
                        CompnameAr = profile[0].CompanyArName;
                        HREmail = profile[0].HREmail;
                        JobTitleStr = profile[0].JobTitleStr;
                        // A null flag becomes false. The fallback branch never sets IsDailyReport,
                        // so the static keeps its earlier value there.
                        IsDailyReport = profile[0].IsAutomatedDailyReport ??false;
                        // For type 1 the owner picture is the personal image and Logo is the
                        // company image. For any other type, Logo is the personal image and
                        // Companylogo is left unchanged.
                        if (profile[0].AccountType == 1)
                        {
                            PicOrLogo = profile[0].OwnerPic;
                            Companylogo = profile[0].Logo;
                        }
                        else
                        {
                            PicOrLogo = profile[0].Logo;
                        }
                        Email = profile[0].Email;
                        CatID = profile[0].CategoryId ?? 0;
                        ContID = profile[0].CountryId ?? 0;
                        NoEmp = profile[0].NumberOfEmployee ?? 0;
                        PacID = profile[0].PackageID ?? 0;
                    }
                    else
                    {
                        Name = sqluser.EnName;
                        CompnameEn = sqluser.CompanyEnName;
                        CompnameAr = sqluser.CompanyArName;
                        HREmail = sqluser.HREmail;
                        JobTitleStr = sqluser.JobTitleStr;
                        if (sqluser.AccountType == 1)
                        {
                            PicOrLogo = sqluser.OwnerPic;
                            Companylogo = sqluser.Logo;
                        }
                        else
                        {
                            PicOrLogo = sqluser.Logo;
                        }
                        Email = sqluser.Email;
                        CatID = sqluser.CategoryId ?? 0;
                        ContID = sqluser.CountryId ?? 0;
                        NoEmp = sqluser.NumberOfEmployee ?? 0;
                        PacID = sqluser.PackageID ?? 0;
                    }
                });
            }
            catch (Exception ex)
            {
                // Only the message survives: the new exception carries no inner exception, and the
                // caller must catch it.
                throw new Exception("opps :error" + ex.Message);
            }
        }
        
    
        public ICommand UpdateCompany { private set; get; }
        /// <summary>
        /// Follows the same order as ApplyUpdateProfile. The server call, however, also sends the
        /// static ContID, CatID, NoEmp and IsDailyReport, which hold 0 or false until a load has
        /// filled them. The picture sent is the static comppic.
        /// </summary>
        private async void ApplyUpdateCompany(object obj = null)
        {
            try

            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    ProfileDS profileDs = new ProfileDS();
                    if (!Utilities.ValidateEmail(this.Email))
                    {
                        await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "Please enter correct email formate \n  يرجى إدخال بريدك الإلكتروني بشكل صحيح أولاً ", "ok");
                        return;
                    }
                    UIsVisible = true;
                    UIsLoading = true;
                    var s = await profileDs.UpdateCompany(CompnameEn, CompnameAr, ContID, CatID, NoEmp, comppic, HREmail,IsDailyReport);
                    await LoadDataAsync();
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", s, "Ok");
                    var user = Utilities.SQlLiteMobileUser;
                    user.CompanyArName = CompnameAr;
                    user.CompanyEnName = CompnameEn;
                    // Stores the same static picture that was just sent, so the cache matches what
                    // the server received.
                    user.companyPic = comppic;
                    user.HREmail = HREmail;
                    sql.UpdateMobileuser(user);
                    if (user.AccountType.Value == 1)
                    {

                        ((RootPage)(App.CustomePage ?? App.Current.MainPage)).ChangePic(user.OwnerPic, user.CompanyCode, user.MemberCode, user.EnName, user.companyPic, user.CompanyEnName);
                    }
                    else
                    {
                        ((RootPage)(App.CustomePage ?? App.Current.MainPage)).ChangePic(user.Logo, user.CompanyCode, user.MemberCode, user.EnName, user.companyPic, user.CompanyEnName);
                    }
                    UIsVisible = false;
                    UIsLoading = false;
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.PopModalAsync();
                }
                else
                {
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Internet connection", "OK");
                    
                    return;
                    

                }
            }
            catch (Exception ex)
            {
                UIsVisible = false;
                UIsLoading = false;
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        public ICommand OrderRequest { private set; get; }

        
        /// <summary>
        /// Builds the package request mostly from the cached user held in sqluser, plus PacID,
        /// NoEmp and the bound Notes. CountryId.Value and CategoryId.Value throw when null, and the
        /// catch shows that as an alert. OwnerName is passed for two consecutive parameters. After
        /// the server message is shown, isView is reset and the page is popped.
        /// </summary>
        private async void ApplyOrderRequest(object obj = null)
        {

            try

            {

                if (CrossConnectivity.Current.IsConnected)
                {

                    ProfileDS profileDs = new ProfileDS();
                    UIsVisible = true;
                    UIsLoading = true;
                    var s = await profileDs.SendRequest(sqluser.CompanyEnName, sqluser.CompanyArName, sqluser.OwnerName, sqluser.OwnerName, sqluser.CountryId.Value, sqluser.CategoryId.Value
                        ,PacID, NoEmp, sqluser.PhoneNumber, sqluser.HREmail, Notes, sqluser.Accid);
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", s, "Ok");
                    isView = false;
                    UIsVisible = false;
                    UIsLoading = false;
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.Navigation.PopModalAsync();
                }
                else
                {
                    await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Internet connection", "OK");
                    
                    return;
                    

                }
            }
            catch (Exception ex)
            {
                UIsVisible = false;
                UIsLoading = false;
                await ((RootPage)(App.CustomePage ?? App.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        /// <summary>
        /// Static singleton shared with other code. It persists the cached user after the password,
        /// profile and company changes.
        /// </summary>
        private static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        /// <summary>
        /// These statistic properties hold full label text (a fixed prefix plus the value), not raw
        /// numbers, so bindings show them as they are.
        /// </summary>
        public string TotalUserNo
        {
            get { return totalUserNo; }
            set
            {
                totalUserNo = value;
                this.OnPropertyChanged("TotalUserNo");
            }
        }

        public string RemainUserNo
        {
            get { return remainUserNo; }
            set
            {
                remainUserNo = value;
                this.OnPropertyChanged("RemainUserNo");
            }
        }

        public string UsedeUserNo
        {
            get { return usedeUserNo; }
            set
            {
                usedeUserNo = value;
                this.OnPropertyChanged("UsedeUserNo");
            }
        }


        public string StartDate
        {
            get { return startDate; }
            set
            {
                startDate = value;
                this.OnPropertyChanged("StartDate");
            }
        }

        public string EndDate
        {
            get { return endDate; }
            set
            {
                endDate = value;
                this.OnPropertyChanged("EndDate");
            }
        }
        public string RemainDays
        {
            get { return remainDays; }
            set
            {
                remainDays = value;
                this.OnPropertyChanged("RemainDays");
            }
        }
        public string NoOfUsers
        {
            get { return noOfUsers; }
            set
            {
                noOfUsers = value;
                this.OnPropertyChanged("NoOfUsers");
            }
        }
        public string Notes
        {
            get { return notes; }
            set
            {
                notes = value;
                this.OnPropertyChanged("Notes");
            }
        }
        /// <summary>
        /// Reads only element 0 of the statistics. A null result changes nothing, and an empty one
        /// throws and is rethrown. For example, a RemainDays of 12 becomes the days prefix followed
        /// by 12. PacID is overwritten here, so a later order request uses this package ID rather
        /// than the one from LoadDataAsync.
        /// </summary>
        public async Task Loadstatistic()
        {
            try
            {
                var profile = await new ProfileDS().GetStatistics();
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    if (profile != null)
                    {
                        TotalUserNo = "Totla number of Users: "+ profile[0].TotalUserNo;
                        RemainUserNo = "Number of remaining Users: "+profile[0].RemainUserNo;
                        UsedeUserNo = "Number of used Users: "+profile[0].UsedeUserNo;
                        StartDate = "Start Date: "+profile[0].StartDate;
                        EndDate = "End Date: " +profile[0].EndDate;
                        RemainDays = "Remaing Days: "+profile[0].RemainDays;
                        NoOfUsers = "Number of Users: "+profile[0].NoOfUsers;
                        PacID = profile[0].PackageID??0;
                    }
                });
            }
            catch (Exception ex)
            {
                // As in LoadDataAsync, the original exception is reduced to its message.
                throw new Exception("opps :error" + ex.Message);
            }
        }
    }

}

/*
 * Backs the contacts tab (company members merged with the phone's address book), the team
 * members' performance page and my performance page. The contacts tab keeps a live connection to
 * the chat hub so the unread-message badges grow as messages arrive; the page closes it when it
 * goes away (isdisAppering tells the close handler not to reconnect).
 */
using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.Services;
using ObreRel.SQLite;
using ObreRel.View;
using ObreRel.View.ContactsPages;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    /// <summary>
    /// Every instance builds its own lists, but the hub connection, its proxy and the instance that
    /// takes badge updates are static. One connection therefore serves whichever instance finished
    /// LoadContacts last.
    /// </summary>
    public class ContactsViweModel : INotifyPropertyChanged
    {
        /// <summary>
        /// No code in this class assigns it. Closed reads it: while it is true, a closed connection
        /// is not started again.
        /// </summary>
        public static bool isdisAppering;
        /// <summary>
        /// The contacts page whose ListView1 RefreshShownList rebinds. While it is null, pin, badge
        /// and chat-open changes still update the contact objects, but the shown list is left as it
        /// is.
        /// </summary>
        public static MobileContacts mobileContacts;
        // My performance figures, read by the page after LoadMyPerformance.
        public static string title;
        /// <summary>
        /// Each count falls back to 0 when the server sends null for it.
        /// </summary>
        public static int tasksinDanger;
        public static int tasks;
        public static int members;
        public static int TotalProg;
        /// <summary>
        /// Created on the first StartConnection and reused after that. The access token is read
        /// once, when the connection is built, so a later token is not sent on this connection.
        /// </summary>
        static HubConnection hubConnection;
        static IHubProxy hubProxy;
        /// <summary>
        /// The instance that last finished LoadContacts. MessageArrived looks up senders in its
        /// ContactList and refreshes through it.
        /// </summary>
        static ContactsViweModel shown;
        static SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        private bool isLoading;
        private string filter;
        /// <summary>
        /// Starts as an empty list, so the page can bind to it and enumerate it before the first
        /// load.
        /// </summary>
        private IEnumerable<UserContact> contactList = new List<UserContact>();
        private ObservableCollection<UserContact> teamMemebrs = new ObservableCollection<UserContact>();

        public ContactsViweModel()
        {
            // A member who is not in the phone book: the dialer opens on the number, from which
            // the phone saves it as a contact.
            AddContact = new Command(ApplyCall);
            Call = new Command(ApplyCall);
            ChatPage = new Command(ApplyChatPage);
            Pin = new Command(ApplyPin);
            ViewTasks = new Command(ApplyViewTasks);
            SendReport = new Command(ApplySendReport);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Alerts and pushes go through this root page's Detail. App.CustomePage is used when it is
        /// set, and MainPage otherwise.
        /// </summary>
        static RootPage Root
        {
            get { return (RootPage)(App.CustomePage ?? Application.Current.MainPage); }
        }

        public bool IsLoading { get { return isLoading; } set { isLoading = value; OnPropertyChanged("IsLoading"); } }
        public string Filter { get { return filter; } set { filter = value; OnPropertyChanged("Filter"); } }
        public IEnumerable<UserContact> ContactList { get { return contactList; } set { contactList = value; OnPropertyChanged("ContactList"); } }
        public ObservableCollection<UserContact> TeamMemebrs { get { return teamMemebrs; } set { teamMemebrs = value; OnPropertyChanged("TeamMemebrs"); } }

        public ICommand AddContact { private set; get; }
        public ICommand Call { private set; get; }
        public ICommand ChatPage { private set; get; }
        public ICommand Pin { private set; get; }
        public ICommand ViewTasks { private set; get; }
        public ICommand SendReport { private set; get; }

        #region Contacts
        /// <summary>
        /// Takes the same path as AllContactsiOS: both only await LoadContacts.
        /// </summary>
        public async Task AllContactsAndroid(string filter)
        {
            await LoadContacts(filter);
        }

        public async Task AllContactsiOS(string filter)
        {
            await LoadContacts(filter);
        }

        /// <summary>
        /// Company members (from the server when online, else from the cache, pins kept) merged
        /// with the phone's contacts by number: a member in the phone book is common, a phone
        /// contact who is no member gets Contact_ID -1.
        /// </summary>
        async Task LoadContacts(string filter)
        {
            Filter = filter;
            List<UserContact> team = null;
            // Errors from the server fetch are swallowed. Whether the device is offline or the
            // fetch fails, the list is then read from whatever the cache already holds.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    await new TeamMemberDS().GetAllTeamMember();
                }
                catch (Exception)
                {
                }
            }
            // Cached rows with id -1 and the signed-in user's own row are dropped, so the user
            // never appears as their own contact.
            team = sql.GetContacts().Where(c => c.Contact_ID != -1 && c.Contact_ID != Utilities.SQlLiteMobileUser.Accid).ToList();

            // If no contacts service is registered, phoneBook stays null and the loop runs over an
            // empty list, which leaves only members.
            IEnumerable<UserContact> phoneBook = null;
            var contactsService = DependencyService.Get<IUserContactsService>();
            if (contactsService != null)
                phoneBook = await contactsService.GetAllContacts();
            var local = new List<UserContact>();
            foreach (var phone in phoneBook ?? new List<UserContact>())
            {
                // Each phone entry marks at most one member, the first whose number matches. A
                // member that matches several phone entries is simply marked again.
                var member = team.FirstOrDefault(m => SameNumber(m.Contact_Number, phone.Contact_Number));
                if (member != null)
                {
                    member.IsCommon = true;
                }
                else
                {
                    // Phone-only entries are built anew on every load. Their pins live only on
                    // these objects, because ApplyPin does not save contacts with id -1.
                    local.Add(new UserContact
                    {
                        Contact_ID = -1,
                        Contact_DisplayName = phone.Contact_DisplayName,
                        Contact_Number = phone.Contact_Number,
                        IsPin = false
                    });
                }
            }
            // Badges start from the unread counts that SQLite returns. MessageArrived then raises
            // them on these objects.
            foreach (var member in team)
                member.ChatCount = sql.GetChatCount(member.Contact_ID);

            // Members come before phone-only entries. Names match without regard to case, but
            // numbers match as plain substrings: "ali" finds "Ali Hassan", while "0100" does not
            // find "+20 100 123 4567", because of the space.
            ContactList = team.Concat(local)
                .Where(c => string.IsNullOrEmpty(filter)
                    || (c.Contact_DisplayName ?? "").ToLower().Contains(filter.ToLower())
                    || (c.Contact_Number ?? "").Contains(filter))
                .ToList();
            IsLoading = false;
            // shown is switched to this instance before the connection starts, so pushed messages
            // land on the list just built.
            shown = this;
            // Runs on every load. StartConnection builds the connection only once, and starts it
            // only when it is disconnected and the device is online.
            StartConnection();
        }

        /// <summary>
        /// Numbers match on their last nine digits, so "+20 100 123 4567" and "01001234567" are
        /// the same phone.
        /// </summary>
        static bool SameNumber(string a, string b)
        {
            string da = new string((a ?? "").Where(char.IsDigit).ToArray());
            string db = new string((b ?? "").Where(char.IsDigit).ToArray());
            // A number with no digits never matches, so two blank numbers do not pair a phone
            // entry with a member.
            if (da.Length == 0 || db.Length == 0)
                return false;
            // n shrinks to the shorter digit string, so a short number such as "123" matches any
            // number that ends in 123.
            int n = Math.Min(9, Math.Min(da.Length, db.Length));
            return da.Substring(da.Length - n) == db.Substring(db.Length - n);
        }

        static void StartConnection()
        {
            try
            {
                // The connection and its handlers are created only once, so repeated loads do not
                // stack extra addMessage or Closed handlers.
                if (hubConnection == null)
                {
                    // Built from API_URL and ending at "signalr", unlike ChatHubVM.Connect, which
                    // cuts "/hubs" from the address it is given.
                    string url = Utilities.API_URL + "signalr";
                    hubConnection = new HubConnection(url,
                        new Dictionary<string, string> { { "token", Utilities.SQlLiteMobileUser.AccessToken } }, false);
                    hubProxy = hubConnection.CreateHubProxy("ChatHub");
                    // Only addMessage is handled here; deletions and typing are not subscribed.
                    hubProxy.On<MessageDetials>("addMessage", msg => Device.BeginInvokeOnMainThread(() => MessageArrived(msg)));
                    hubConnection.Closed += Closed;
                }
                // Start is not awaited, so LoadContacts returns before the connection is up.
                if (hubConnection.State == ConnectionState.Disconnected && CrossConnectivity.Current.IsConnected)
                    hubConnection.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A private message to me raises its sender's badge on the shown list.
        /// </summary>
        static void MessageArrived(MessageDetials msg)
        {
            // Only private messages addressed to the signed-in user count. Group messages and the
            // user's own sends are ignored.
            if (shown == null || msg == null || msg.ChatType != ChatType.PRV || msg.ChatTo != Utilities.SQlLiteMobileUser.Accid)
                return;
            var contact = shown.ContactList.FirstOrDefault(c => c.Contact_ID == msg.ChatFrom);
            if (contact == null)
                return;
            // The count is raised on the in-memory contact only.
            contact.ChatCount++;
            shown.RefreshShownList();
        }

        void RefreshShownList()
        {
            if (mobileContacts == null)
                return;
            // Found by its name ListView1 on the page. If the page has no such element, nothing is
            // refreshed.
            var list = mobileContacts.FindByName<ListView>("ListView1");
            if (list != null)
            {
                // Setting null first makes the ListView drop its current rows before the sorted
                // list is bound. Pinned contacts come first, then the latest action.
                list.ItemsSource = null;
                list.ItemsSource = ContactList.OrderByDescending(t => t.IsPin).ThenByDescending(t => t.LastActionDate).ToList();
            }
        }

        static void Closed()
        {
            // Unlike ChatHubVM, state is not checked again after the pause. StartConnection itself
            // starts only when disconnected and online; if the device is still offline then,
            // nothing starts, and no close follows to schedule another try.
            if (!isdisAppering && !App.isSleep)
            {
                Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(t => StartConnection());
            }
        }

        /// <summary>
        /// Stops the contacts tab's live connection (the tab goes away, or the app sleeps).
        /// </summary>
        public static void Connection_Closed()
        {
            // Stopping raises Closed. Unless isdisAppering or App.isSleep is already set, Closed
            // then schedules a restart five seconds later.
            if (hubConnection != null && hubConnection.State != ConnectionState.Disconnected)
                hubConnection.Stop();
        }

        void ApplyPin(object obj)
        {
            var contact = (UserContact)obj;
            // A null pin counts as unpinned, so the first tap pins the contact.
            contact.IsPin = !(contact.IsPin ?? false);
            // Phone-only contacts have no cache row, so their pin stays on the in-memory object
            // until the next load rebuilds it.
            if (contact.Contact_ID != -1)
                sql.UpdateAPiContacts(contact);
            RefreshShownList();
        }

        void ApplyCall(object obj)
        {
            var contact = (UserContact)obj;
            // Contacts without a number do nothing; otherwise the number goes into the tel: URI as
            // it is stored.
            if (!string.IsNullOrEmpty(contact.Contact_Number))
                Device.OpenUri(new Uri("tel:" + contact.Contact_Number));
        }

        async void ApplyChatPage(object obj)
        {
            var contact = (UserContact)obj;
            // Phone-only contacts cannot chat; the user is asked to invite them instead.
            if (contact.Contact_ID == -1)
            {
                await Root.Detail.DisplayAlert("Task Manager", "This Contact is not a Member please invite", "ok");
                return;
            }
            // Clears the badge on the in-memory contact before the chat page opens.
            contact.ChatCount = 0;
            RefreshShownList();
            await Root.Detail.Navigation.PushAsync(new ChatPage(contact.Contact_ID, contact.Contact_DisplayName));
        }

        async void ApplyViewTasks(object obj)
        {
            var contact = (UserContact)obj;
            // The contact's id is handed to the tasks page through the static
            // ToAndByUserTasksVM.uid.
            ToAndByUserTasksVM.uid = contact.Contact_ID;
            if (contact.Contact_ID == -1)
            {
                await Root.Detail.DisplayAlert("Task Manager", "This Contact is not a Member please invite", "ok");
                return;
            }
            await Root.Detail.Navigation.PushAsync(new ContactsTasks(contact.Contact_ID));
        }
        #endregion

        #region Performance
        /// <summary>
        /// Each team member's progress between the two dates.
        /// </summary>
        public async Task LoadMyTeamMember(DateTime from, DateTime to)
        {
            var list = await new TeamMemberDS().GetSubTeamLeaveBalance(from, to);
            // A null result shows an empty list. Replacing the collection rebinds the page and
            // also decides what ApplySendReport sends.
            TeamMemebrs = new ObservableCollection<UserContact>(list ?? new List<UserContact>());
        }

        /// <summary>
        /// My own figures: position, tasks in danger, tasks, team size and total progress.
        /// </summary>
        public async Task LoadMyPerformance()
        {
            var list = await new TeamMemberDS().GetLogedinUserBalance();
            // Only the first row is used. When no row comes back, all five statics keep their
            // previous values.
            var me = list == null ? null : list.FirstOrDefault();
            if (me == null)
                return;
            title = me.Contact_Postion;
            tasksinDanger = me.tasksinDanger ?? 0;
            tasks = me.NumberOfTasks ?? 0;
            members = me.numOfTeam ?? 0;
            TotalProg = me.TotalProgress ?? 0;
        }

        /// <summary>
        /// Sends the shown members' performance report.
        /// </summary>
        async void ApplySendReport(object obj)
        {
            try
            {
                IsLoading = true;
                var teamMemberDS = new TeamMemberDS();
                // The report covers whatever TeamMemebrs holds, which is the last LoadMyTeamMember
                // result; an empty list is still sent.
                await teamMemberDS.SendReport(TeamMemebrs.ToList());
                IsLoading = false;
                // The reply text is read from the data source's fullresult after the call and
                // shown in both languages.
                await Root.Detail.DisplayAlert("Task Manager", teamMemberDS.fullresult.ArabicMessage + "\n" + teamMemberDS.fullresult.EnglishMessage, "OK");
            }
            catch (Exception ex)
            {
                // IsLoading is cleared on failure too, so the page's busy indicator stops before
                // the alert appears.
                IsLoading = false;
                await Root.Detail.DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
        #endregion
    }
}

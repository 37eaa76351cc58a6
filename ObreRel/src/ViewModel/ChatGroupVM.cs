/*
 * View model of the group pages: the group list (GroupList), a group's chat (GroupChatPage),
 * creating a group (CreateGroup), its details and members (GroupDetails) and adding members
 * (AddNewMembers). Like SignalRClient, the group chat page holds two instances: the XAML one
 * loads and sends the messages through ChatDS, the one built with the hub address keeps its own
 * SignalR connection (ChatHubVM) with the status and typing labels. A message pushed by the server for the
 * open group reloads it. Lists are kept as one collection each and refilled in place, so the
 * search text (Filter) narrows what the pages show. Offline, sent messages are kept in SQLite
 * with IsOffline set, and the App sends them when the network comes back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.View.GroupChat;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public class ChatGroupVM : ChatHubVM<ChatGroupVM>
    {
        /// <summary>
        /// Id of the open group; sent with the typing state.
        /// </summary>
        public static int chatid;
        /// <summary>
        /// Picture (base64), name and creation date of the group being shown or edited, read by
        /// GroupDetails; icon is also the picture CreateGroup and UpdateGroup send.
        /// </summary>
        public static string icon;
        public static string groupTitelDetail;
        public static string createdDate;
        /// <summary>
        /// Set when members were added, so GroupDetails loads them again when it shows.
        /// </summary>
        public static bool Reload;

        static ChatGroupVM groupVM;

        private ChatDS chatDS = new ChatDS();
        private SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        /// <summary>
        /// Everything loaded for the lists; the shown collections are these narrowed by Filter.
        /// </summary>
        private List<GroupListDetails> allGroups = new List<GroupListDetails>();
        private List<TeamMember> allTeam = new List<TeamMember>();
        private List<TeamMember> allNew = new List<TeamMember>();
        private int GroupID;

        private ObservableCollection<UserContactGroup> groupMemebrs;
        private string filter;
        private string groupTitle;
        private object objItemSelected;

        public GroupChatPage Page;
        public GroupDetails groupDetails;
        public int CurrChatID;

        public ChatGroupVM()
        {
            GroupLists = new ObservableCollection<GroupListDetails>();
            TeamMemebrs = new ObservableCollection<TeamMember>();
            NewMember = new ObservableCollection<TeamMember>();
            GroupMemebrs = new ObservableCollection<UserContactGroup>();
            SendMessage = new Command(ApplySendMessage);
            Delete = new Command(ApplyDelete);
            CreateGroup = new Command(ApplyCreateGroup);
            UpdateGroup = new Command(ApplyUpdateGroup);
            AddMember = new Command(ApplyAddMember);
            RemoveMember = new Command(ApplyRemoveMember);
            SaveNewMembers = new Command(ApplySaveNewMembers);
        }

        /// <summary>
        /// url is the hub script address (".../signalr/hubs"): this instance keeps the connection.
        /// </summary>
        public ChatGroupVM(string url) : this()
        {
            Connect(url, msg => groupVM?.MessageReceived(msg), (from, chat, state) =>
            {
                if (chat == chatid)
                {
                    var member = sql.GetGroupMembers(chat).FirstOrDefault(t => t.Contact_ID == from);
                    Writing = state == 1 ? (member != null ? member.EnglishName + " is typing..." : "typing...") : "";
                }
            });
        }

        #region Connection
        /// <summary>
        /// state 1: the user is typing in group chatId; 2: stopped.
        /// </summary>
        public void Typing(int chatId, int state)
        {
            if (hubConnection.State == ConnectionState.Connected)
            {
                hubProxy.Invoke("Typing", chatId, state, -1);
            }
        }

        /// <summary>
        /// A pushed message (new or deleted) of the open group reloads it.
        /// </summary>
        private async void MessageReceived(MessageDetials msg)
        {
            try
            {
                if (msg.ChatType != ChatType.Group || msg.ChatId != chatid)
                {
                    return;
                }
                await LoadChat(chatid);
                if (Page != null)
                {
                    MessagingCenter.Send(Page, "scroll");
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Bindable
        public ObservableCollection<GroupListDetails> GroupLists { get; private set; }
        public ObservableCollection<TeamMember> TeamMemebrs { get; private set; }
        public ObservableCollection<TeamMember> NewMember { get; private set; }
        public ObservableCollection<UserContactGroup> GroupMemebrs
        {
            get { return groupMemebrs; }
            set
            {
                groupMemebrs = value;
                OnPropertyChanged("GroupMemebrs");
            }
        }
        /// <summary>
        /// Search text: narrows the groups, the team members to choose and the members to add.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                OnPropertyChanged("Filter");
                ApplyFilter();
            }
        }
        public string GroupTitle
        {
            get { return groupTitle; }
            set
            {
                groupTitle = value;
                OnPropertyChanged("GroupTitle");
            }
        }
        /// <summary>
        /// The group tapped in the list: its chat opens.
        /// </summary>
        public object ObjItemSelected
        {
            get { return objItemSelected; }
            set
            {
                objItemSelected = value;
                OnPropertyChanged("ObjItemSelected");
                if (value is GroupListDetails group)
                {
                    OpenGroup(group);
                }
            }
        }

        public ICommand SendMessage { get; set; }
        public ICommand Delete { get; set; }
        public ICommand CreateGroup { get; set; }
        public ICommand UpdateGroup { get; set; }
        public ICommand AddMember { get; set; }
        public ICommand RemoveMember { get; set; }
        public ICommand SaveNewMembers { get; set; }
        #endregion

        #region Groups
        /// <summary>
        /// Loads the user's groups from the server into SQLite and lists them from there.
        /// </summary>
        public async Task LoadGroupsForCurUser()
        {
            IsLoading = true;
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    await chatDS.GetListOfChatGroupForCurUser();
                }
                allGroups = sql.GetGroups().ToList();
                ApplyFilter();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void OpenGroup(GroupListDetails group)
        {
            groupTitelDetail = group.Title;
            createdDate = group.CreatedDate;
            icon = group.icon;
            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new GroupChatPage(group.ChatId, group.Title));
            ObjItemSelected = null;
        }

        /// <summary>
        /// The team members to choose from for a new group.
        /// </summary>
        public async Task LoadDataAsync()
        {
            IsLoading = true;
            try
            {
                icon = null;
                var team = await new TeamMemberDS().GetTeamMembers();
                allTeam = team != null ? team.ToList() : new List<TeamMember>();
                ApplyFilter();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void ApplyCreateGroup()
        {
            try
            {
                var members = string.Join(",", allTeam.Where(t => t.Selected).Select(t => t.AccId));
                var result = await chatDS.CreateChatGroup(icon, GroupTitle, members, DateTime.Now);
                await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                if (result != null)
                {
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Loads the members of group groupId (from the server into SQLite, unless a search text
        /// narrows the stored list).
        /// </summary>
        public async Task LoadGroupMembers(int groupId, string filter)
        {
            GroupID = groupId;
            IsLoading = true;
            try
            {
                if (string.IsNullOrEmpty(filter) && CrossConnectivity.Current.IsConnected)
                {
                    await chatDS.GetGroupMemeber(groupId);
                }
                GroupMemebrs = new ObservableCollection<UserContactGroup>(sql.GetGroupMembers(groupId)
                    .Where(t => string.IsNullOrEmpty(filter) || (t.EnglishName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void ApplyUpdateGroup()
        {
            try
            {
                var result = await chatDS.UpdateChatGroup(icon, GroupTitle, GroupID);
                if (result != null)
                {
                    groupTitelDetail = GroupTitle;
                }
                await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        private async void ApplyRemoveMember(object obj)
        {
            try
            {
                var member = (UserContactGroup)obj;
                await chatDS.DeleteMember(member.Contact_ID, GroupID);
                await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                if (chatDS.fullresult.Success)
                {
                    await LoadGroupMembers(GroupID, "");
                }
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        private async void ApplyAddMember()
        {
            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new AddNewMembers(GroupID));
        }

        /// <summary>
        /// The team members who are not yet in group groupId.
        /// </summary>
        public async Task LoadAddMembers(int groupId)
        {
            GroupID = groupId;
            IsLoading = true;
            try
            {
                var team = await new TeamMemberDS().GetTeamMembers();
                var members = sql.GetGroupMembers(groupId).Select(t => t.Contact_ID).ToList();
                allNew = team != null ? team.Where(t => !members.Contains(t.AccId)).ToList() : new List<TeamMember>();
                ApplyFilter();
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void ApplySaveNewMembers()
        {
            try
            {
                var members = string.Join(",", allNew.Where(t => t.Selected).Select(t => t.AccId));
                var result = await chatDS.AddNewMembers(members, GroupID);
                await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                if (result != null)
                {
                    Reload = true;
                    await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Deletes group groupId on the server and here, then leaves its chat.
        /// </summary>
        public async Task ApplyRemoveGroup(int groupId)
        {
            try
            {
                var answer = await chatDS.DeleteGroup(groupId);
                if (!chatDS.fullresult.Success)
                {
                    await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                    return;
                }
                var group = sql.FindIDGroup(groupId);
                if (group != null)
                {
                    sql.DeleteGroup(group);
                }
                await ShowMessage(answer);
                await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        private void ApplyFilter()
        {
            Refill(GroupLists, allGroups.Where(t => Matches(t.Title)));
            Refill(TeamMemebrs, allTeam.Where(t => Matches(t.EnglishName)));
            Refill(NewMember, allNew.Where(t => Matches(t.EnglishName)));
        }

        private bool Matches(string name)
        {
            return string.IsNullOrEmpty(Filter) || (name ?? "").IndexOf(Filter, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void Refill<T>(ObservableCollection<T> list, IEnumerable<T> items)
        {
            list.Clear();
            foreach (var item in items.ToList())
            {
                list.Add(item);
            }
        }
        #endregion

        #region Chat
        /// <summary>
        /// Loads the messages of group groupId from the server (stored in SQLite on the way), or
        /// from SQLite when offline.
        /// </summary>
        public async Task LoadChat(int groupId)
        {
            CurrChatID = chatid = groupId;
            groupVM = this;
            var group = sql.FindIDGroup(groupId);
            if (group != null)
            {
                groupTitelDetail = group.Title;
                createdDate = group.CreatedDate;
                icon = group.icon;
            }
            IsLoading = IsVisible = true;
            try
            {
                List<MessageDetials> list = null;
                if (CrossConnectivity.Current.IsConnected)
                {
                    list = await chatDS.GetChatGroupList(groupId, ChatType.Group, null);
                }
                // An empty chat comes as one row with ChatMsgId -1 that only carries the chat's id.
                Chatlist = new ObservableCollection<MessageDetials>((list ?? sql.GetGroupMessages(groupId, ChatType.Group)).Where(t => t.ChatMsgId != -1));
            }
            finally
            {
                IsLoading = IsVisible = false;
            }
        }

        private async void ApplySendMessage()
        {
            if (!string.IsNullOrWhiteSpace(ChatMessage))
            {
                await Send(MsgType.Text, ChatMessage, "");
            }
        }

        public async Task SendImage(string base64)
        {
            await Send(MsgType.Image, "", base64);
        }

        /// <summary>
        /// Sends one message to the open group and adds what the server echoes; offline it is
        /// stored for the App to send later and shown at once.
        /// </summary>
        private async Task Send(MsgType type, string text, string img)
        {
            ChatMessage = "";
            try
            {
                ChatDS.group = true;
                if (CrossConnectivity.Current.IsConnected)
                {
                    var sent = await chatDS.AddNewMessage(false, -1, type, text, CurrChatID, img, null, ChatType.Group);
                    if (sent == null)
                    {
                        await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                        return;
                    }
                    foreach (var msg in sent)
                    {
                        Chatlist.Add(msg);
                    }
                }
                else
                {
                    KeepOffline(-1, CurrChatID, ChatType.Group, null, type, text, img, null);
                }
                if (Page != null)
                {
                    MessagingCenter.Send(Page, "scroll");
                }
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Sends a file (attachment or voice note) to group chatId.
        /// </summary>
        public async Task SendAttach(byte[] data, int chatId, string fileName, MsgType type)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var sent = await chatDS.AddAttach(data, chatId, fileName, type, -1);
                    if (sent == null)
                    {
                        await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                        return;
                    }
                    foreach (var msg in sent)
                    {
                        Chatlist.Add(msg);
                    }
                }
                else
                {
                    KeepOffline(-1, chatId, ChatType.Group, null, type, fileName, null, data);
                }
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Deletes a message on the server and loads the group again, which shows it as deleted.
        /// </summary>
        private async void ApplyDelete(object obj)
        {
            try
            {
                var msg = (MessageDetials)obj;
                await chatDS.DeleteChatMessage(msg.ChatId, msg.ChatMsgId);
                if (!chatDS.fullresult.Success)
                {
                    await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                    return;
                }
                await LoadChat(chatid);
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }
        #endregion
    }
}

/*
 * View model of the private chat (ChatPage), the two task chats (ChatPageForTaskSent,
 * ChatPageForTaskInbox), the task picker of a chat (ChatTasks) and the live connection of those
 * pages and of TaskManagerWeb. A page holds two instances: the XAML one is its BindingContext and
 * loads, lists and sends the messages through ChatDS; the one built with the hub address keeps
 * the SignalR connection (ChatHubVM), the status and typing labels. Messages go to the server by REST; the
 * server pushes them to the other side over the hub ("addMessage"), where the open conversation
 * is loaded again and the page is asked to scroll. Typing state and the web portal's QR login go
 * over the hub. Offline, sent messages are kept in SQLite with IsOffline set, and the App sends
 * them when the network comes back.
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
using ObreRel.View.ContactsPages;
using ObreRel.View.ToUserTaskDetails;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public class SignalRClient : ChatHubVM<SignalRClient>
    {
        /// <summary>
        /// The chat partner and, for task chats, the task. Pages and notifications set them before
        /// a chat opens; LoadChat and LoadChatTask set SendToID to the partner they load.
        /// </summary>
        public static int SendToID;
        public static int TaskID;
        /// <summary>
        /// Server id of the open conversation (0 until it has a message); sent with the typing
        /// state.
        /// </summary>
        public static int chatid;
        /// <summary>
        /// True while a task chat is open, false for a private chat.
        /// </summary>
        public static bool chatTask;
        public static bool SentScreen;
        public static bool InboxScreen;

        /// <summary>
        /// The instance that loaded the open conversation; pushed messages reload it.
        /// </summary>
        static SignalRClient chatVM;

        private ChatDS chatDS = new ChatDS();
        private SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        private string filterTM;
        private object itemSelected;

        public ChatPage Page;
        public ChatPageForTaskSent PageSent;
        public ChatPageForTaskInbox PageInbox;
        /// <summary>
        /// Server id of the conversation this instance shows; 0 until it has a message.
        /// </summary>
        public int CurrChatID;
        /// <summary>
        /// The partner, task and kind this instance loaded, so its page can make it the open chat
        /// again; loadedSendTo is -1 until it loads.
        /// </summary>
        int loadedSendTo = -1, loadedTaskID;
        bool loadedTask;

        public SignalRClient()
        {
            SendMessage = new Command(ApplySendMessage);
            SendTaskMessage = new Command(ApplySendTaskMessage);
            DeletePR = new Command(ApplyDelete);
            DeleteTask = new Command(ApplyDelete);
            SHowTeamMemberTaskDetails = new Command(ApplyShowTask);
        }

        /// <summary>
        /// url is the hub script address (".../signalr/hubs"): this instance keeps the connection.
        /// </summary>
        public SignalRClient(string url) : this()
        {
            Connect(url, msg => chatVM?.MessageReceived(msg), (from, chat, state) =>
            {
                if (from == SendToID && (chat == chatid || chat == 0))
                {
                    Writing = state == 1 ? "typing..." : "";
                }
            });
        }

        #region Connection
        /// <summary>
        /// state 1: the user is typing in chat chatId; 2: stopped.
        /// </summary>
        public void Typing(int chatId, int state)
        {
            if (hubConnection.State == ConnectionState.Connected)
            {
                hubProxy.Invoke("Typing", chatId, state, SendToID);
            }
        }

        /// <summary>
        /// Logs the web portal session shown as this QR code in as the current user.
        /// </summary>
        public void QRLogin(string code)
        {
            hubProxy.Invoke("QRLogin", code);
        }

        /// <summary>
        /// A pushed message (new or deleted) of the open conversation reloads it.
        /// </summary>
        private async void MessageReceived(MessageDetials msg)
        {
            try
            {
                // Until the conversation has an id, a message from the partner of the same kind is
                // taken as one of it.
                if (CurrChatID != 0 ? msg.ChatId != CurrChatID
                    : msg.ChatFrom != SendToID || msg.ChatType != (chatTask ? ChatType.TaskPRV : ChatType.PRV))
                {
                    return;
                }
                await Load(SendToID, chatTask);
                MessagingCenter.Send(this, "scroll");
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Bindable
        public string FilterTM
        {
            get { return filterTM; }
            set
            {
                filterTM = value;
                OnPropertyChanged("FilterTM");
            }
        }
        /// <summary>
        /// The task picked on ChatTasks: it is sent into the open private chat as a task message
        /// and the picker closes.
        /// </summary>
        public object ItemSelected
        {
            get { return itemSelected; }
            set
            {
                itemSelected = value;
                OnPropertyChanged("ItemSelected");
                if (value is TaskOfTeamMember task)
                {
                    AttachTask(task);
                }
            }
        }

        public ICommand SendMessage { get; set; }
        public ICommand SendTaskMessage { get; set; }
        public ICommand DeletePR { get; set; }
        public ICommand DeleteTask { get; set; }
        public ICommand SHowTeamMemberTaskDetails { get; set; }
        #endregion

        #region Load
        /// <summary>
        /// Loads the private chat with sendTo from the server (stored in SQLite on the way), or
        /// from SQLite when offline.
        /// </summary>
        public Task LoadChat(int sendTo)
        {
            return Load(sendTo, false);
        }

        /// <summary>
        /// Loads the chat with sendTo about the task TaskID.
        /// </summary>
        public Task LoadChatTask(int sendTo)
        {
            return Load(sendTo, true);
        }

        /// <summary>
        /// Loads the chat with sendTo, about the task TaskID when task is set, and makes it the
        /// open one.
        /// </summary>
        private async Task Load(int sendTo, bool task)
        {
            SendToID = loadedSendTo = sendTo;
            if (task)
            {
                loadedTaskID = TaskID;
            }
            chatTask = loadedTask = task;
            chatVM = this;
            IsLoading = IsVisible = true;
            try
            {
                List<MessageDetials> list = null;
                if (CrossConnectivity.Current.IsConnected)
                {
                    list = task ? await chatDS.GetChatTaskList(sendTo, TaskID) : await chatDS.GetChatList(sendTo);
                }
                var messages = list ?? (task ? sql.GetTaskPRIVMessages(Utilities.SQlLiteMobileUser.Accid, sendTo, TaskID)
                    : sql.GetPRIVMessages(Utilities.SQlLiteMobileUser.Accid, sendTo));
                // An empty chat comes as one row with ChatMsgId -1 that only carries the chat's id.
                CurrChatID = chatid = messages.Select(t => t.ChatId).FirstOrDefault(t => t != 0);
                Chatlist = new ObservableCollection<MessageDetials>(messages.Where(t => t.ChatMsgId != -1));
            }
            finally
            {
                IsLoading = IsVisible = false;
            }
        }

        /// <summary>
        /// Its page is shown again (back from another chat, or its tab chosen): the conversation
        /// this instance loaded is the open one again, for sending, typing and pushed messages.
        /// </summary>
        public void Activate()
        {
            if (loadedSendTo == -1)
            {
                return;
            }
            SendToID = loadedSendTo;
            TaskID = loadedTaskID;
            chatTask = loadedTask;
            chatid = CurrChatID;
            chatVM = this;
        }
        #endregion

        #region Send
        private async void ApplySendMessage()
        {
            if (!string.IsNullOrWhiteSpace(ChatMessage))
            {
                await Send(MsgType.Text, ChatMessage, "", ChatType.PRV, null);
            }
        }

        private async void ApplySendTaskMessage()
        {
            if (!string.IsNullOrWhiteSpace(ChatMessage))
            {
                await Send(MsgType.Text, ChatMessage, "", ChatType.TaskPRV, TaskID);
            }
        }

        public async Task SendImage(string base64)
        {
            await Send(MsgType.Image, "", base64, ChatType.PRV, null);
        }

        public async Task SendTaskImage(string base64)
        {
            await Send(MsgType.Image, "", base64, ChatType.TaskPRV, TaskID);
        }

        private async void AttachTask(TaskOfTeamMember task)
        {
            await (chatVM ?? this).Send(MsgType.Task, task.Title, "", ChatType.PRV, task.TaskId);
            await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PopAsync();
        }

        /// <summary>
        /// Sends one message to SendToID in this conversation and adds what the server echoes;
        /// offline it is stored for the App to send later and shown at once.
        /// </summary>
        private async Task Send(MsgType type, string text, string img, ChatType chatType, int? taskId)
        {
            ChatMessage = "";
            try
            {
                ChatDS.group = false;
                if (CrossConnectivity.Current.IsConnected)
                {
                    var sent = await chatDS.AddNewMessage(false, SendToID, type, text, CurrChatID, img, taskId, chatType);
                    if (sent == null)
                    {
                        await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                        return;
                    }
                    AddSent(sent);
                }
                else
                {
                    KeepOffline(SendToID, CurrChatID, chatType, taskId, type, text, img, null);
                }
                MessagingCenter.Send(this, "scroll");
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Sends a file (attachment or voice note) to sendTo in chat chatId.
        /// </summary>
        public async Task SendAttach(byte[] data, int chatId, string fileName, MsgType type, int sendTo)
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var sent = await chatDS.AddAttach(data, chatId, fileName, type, sendTo);
                    if (sent == null)
                    {
                        await ShowMessage(chatDS.fullresult.ArabicMessage + "\n" + chatDS.fullresult.EnglishMessage);
                        return;
                    }
                    AddSent(sent);
                }
                else
                {
                    KeepOffline(sendTo, chatId, chatTask ? ChatType.TaskPRV : ChatType.PRV, chatTask ? TaskID : (int?)null, type, fileName, null, data);
                }
                MessagingCenter.Send(this, "scroll");
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        private void AddSent(IEnumerable<MessageDetials> sent)
        {
            foreach (var msg in sent)
            {
                Chatlist.Add(msg);
                CurrChatID = chatid = msg.ChatId;
            }
        }
        #endregion

        #region Message commands
        /// <summary>
        /// Deletes a message on the server and loads the conversation again, which shows it as
        /// deleted.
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
                await Load(SendToID, chatTask);
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// A task message opens the partner's task, when it is one of the team's tasks kept here.
        /// </summary>
        private void ApplyShowTask(object obj)
        {
            var msg = (MessageDetials)obj;
            var task = sql.GetOneTaskOfTeamMember(SendToID, msg.TaskId ?? 0);
            if (task != null)
            {
                new ToAndByUserTasksVM().GoToTMTaskDetails(task);
            }
        }
        #endregion
    }
}

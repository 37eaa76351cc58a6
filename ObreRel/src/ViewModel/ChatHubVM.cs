/*
 * What the two live chat view models share: SignalRClient (private and task chats, the web
 * portal's QR login) and ChatGroupVM (group chat). The instance a page builds with the hub
 * address keeps a SignalR connection to "ChatHub", with the user's access token on every request,
 * and shows its state in the connection banner. A close that is not caused by a page leaving or
 * the app sleeping is a lost connection, started again after a pause. Both keep messages sent
 * offline, play voice notes, open attachments and show alerts alike. T is the view model itself,
 * so each kind has its own isdisAppering and its own connection started last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNet.SignalR.Client;
using Plugin.SimpleAudioPlayer;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.Services;
using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.ViewModel
{
    public abstract class ChatHubVM<T> : INotifyPropertyChanged where T : ChatHubVM<T>
    {
        /// <summary>
        /// Set by a page that is leaving before it closes the connection, so the close handler
        /// does not start the connection again.
        /// </summary>
        public static bool isdisAppering;

        /// <summary>
        /// The instance whose connection was started last; Connection_Closed closes it.
        /// </summary>
        static ChatHubVM<T> connected;

        protected HubConnection hubConnection;
        protected IHubProxy hubProxy;

        private ObservableCollection<MessageDetials> chatlist;
        private string chatMessage;
        private bool isLoading;
        private bool isVisible;
        private string connectionText;
        private Color connectionColor;
        private bool connectionView;
        private string writing;

        protected ChatHubVM()
        {
            Chatlist = new ObservableCollection<MessageDetials>();
            Record = new Command(() => { });
            Play = new Command(PlayVoice);
            ViewAttach = new Command(OpenAttachment);
            ViewImage = new Command(OpenAttachment);
        }

        /// <summary>
        /// url is the hub script address (".../signalr/hubs"); the connection itself is at its
        /// parent, ".../signalr". Messages the server pushes (new or deleted) go to pushed, the
        /// typing state (from user, chat, state) to typing, both on the main thread.
        /// </summary>
        protected void Connect(string url, Action<MessageDetials> pushed, Action<int, int, int> typing)
        {
            hubConnection = new HubConnection(url.Substring(0, url.LastIndexOf("/hubs")),
                new Dictionary<string, string> { { "token", Utilities.SQlLiteMobileUser.AccessToken } }, false);
            hubProxy = hubConnection.CreateHubProxy("ChatHub");
            hubProxy.On<MessageDetials>("addMessage", msg => Device.BeginInvokeOnMainThread(() => pushed(msg)));
            hubProxy.On<MessageDetials>("deleteMessage", msg => Device.BeginInvokeOnMainThread(() => pushed(msg)));
            hubProxy.On<int, int, int>("typing", (from, chat, state) => Device.BeginInvokeOnMainThread(() => typing(from, chat, state)));
            hubConnection.StateChanged += change => Device.BeginInvokeOnMainThread(() => ShowState(change.NewState));
            hubConnection.Closed += Closed;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Connection
        public ConnectionState ConnectionState
        {
            get { return hubConnection.State; }
        }

        public bool IsConnectedOrConnecting
        {
            get { return hubConnection.State != ConnectionState.Disconnected; }
        }

        public Task Start()
        {
            connected = this;
            return hubConnection.Start();
        }

        /// <summary>
        /// Closes the connection started last (pages leaving, the app going to sleep).
        /// </summary>
        public static void Connection_Closed()
        {
            if (connected != null && connected.hubConnection.State != ConnectionState.Disconnected)
            {
                connected.hubConnection.Stop();
            }
        }

        private void Closed()
        {
            if (!isdisAppering && !App.isSleep && connected == this)
            {
                Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(t =>
                {
                    if (!isdisAppering && !App.isSleep && connected == this && hubConnection.State == ConnectionState.Disconnected)
                    {
                        hubConnection.Start();
                    }
                });
            }
        }

        private void ShowState(ConnectionState state)
        {
            switch (state)
            {
                case ConnectionState.Connecting:
                    ConnectionText = "Connecting...";
                    ConnectionColor = Color.Orange;
                    break;
                case ConnectionState.Connected:
                    ConnectionText = "Connected";
                    ConnectionColor = Color.Green;
                    break;
                case ConnectionState.Reconnecting:
                    ConnectionText = "Reconnecting...";
                    ConnectionColor = Color.Orange;
                    break;
                default:
                    ConnectionText = "Disconnected";
                    ConnectionColor = Color.Red;
                    Writing = "";
                    break;
            }
            ConnectionView = state != ConnectionState.Connected;
            OnPropertyChanged("ConnectionState");
            OnPropertyChanged("IsConnectedOrConnecting");
        }
        #endregion

        #region Bindable
        public ObservableCollection<MessageDetials> Chatlist
        {
            get { return chatlist; }
            set
            {
                chatlist = value;
                OnPropertyChanged("Chatlist");
            }
        }
        public string ChatMessage
        {
            get { return chatMessage; }
            set
            {
                chatMessage = value;
                OnPropertyChanged("ChatMessage");
            }
        }
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }
        public string ConnectionText
        {
            get { return connectionText; }
            set
            {
                connectionText = value;
                OnPropertyChanged("ConnectionText");
            }
        }
        public Color ConnectionColor
        {
            get { return connectionColor; }
            set
            {
                connectionColor = value;
                OnPropertyChanged("ConnectionColor");
            }
        }
        public bool ConnectionView
        {
            get { return connectionView; }
            set
            {
                connectionView = value;
                OnPropertyChanged("ConnectionView");
            }
        }
        /// <summary>
        /// "typing..." while the chat partner (or a group member) types.
        /// </summary>
        public string Writing
        {
            get { return writing; }
            set
            {
                writing = value;
                OnPropertyChanged("Writing");
            }
        }
        /// <summary>
        /// The page's own tap handler on the record image records and sends the voice note.
        /// </summary>
        public ICommand Record { get; set; }
        public ICommand Play { get; set; }
        public ICommand ViewAttach { get; set; }
        public ICommand ViewImage { get; set; }
        #endregion

        #region Offline
        /// <summary>
        /// Offline, a message (text, image or task; or a file's name with its data) is kept in
        /// SQLite with IsOffline set, for the App to send when the network comes back, and shown
        /// in Chatlist at once.
        /// </summary>
        protected void KeepOffline(int to, int chatId, ChatType chatType, int? taskId, MsgType type, string text, string img, byte[] data)
        {
            var msg = new MessageDetials
            {
                ChatFrom = Utilities.SQlLiteMobileUser.Accid,
                ChatTo = to,
                ChatId = chatId,
                ChatType = chatType,
                TaskId = taskId,
                MsgType = type,
                Message = data == null ? text : null,
                Value = text,
                ImgFile = img,
                Stream = data,
                MsgDate = DateTime.Now,
                IsText = type == MsgType.Text,
                IsImage = type == MsgType.Image,
                IsTask = type == MsgType.Task,
                IsFile = type == MsgType.Attachment,
                IsVoice = type == MsgType.Voice,
                IsOffline = true
            };
            SQlLiteDataSource.SQlLiteDataSourceTon.AddMessage(msg);
            Chatlist.Add(msg);
        }
        #endregion

        #region Message commands
        /// <summary>
        /// Plays a voice note from its local file or its server address.
        /// </summary>
        internal static async void PlayVoice(object obj)
        {
            try
            {
                var msg = (MessageDetials)obj;
                Stream stream;
                if (msg.Value.StartsWith("http"))
                {
                    using (var client = new HttpClient())
                    {
                        stream = new MemoryStream(await client.GetByteArrayAsync(msg.Value));
                    }
                }
                else
                {
                    stream = File.OpenRead(msg.Value);
                }
                CrossSimpleAudioPlayer.Current.Load(stream);
                CrossSimpleAudioPlayer.Current.Play();
            }
            catch (Exception ex)
            {
                await ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Opens an attachment or image: a local file with the device's viewer, an address in the
        /// browser.
        /// </summary>
        internal static void OpenAttachment(object obj)
        {
            var msg = (MessageDetials)obj;
            if (msg.Value.StartsWith("http"))
            {
                Device.OpenUri(new Uri(msg.Value));
            }
            else
            {
                DependencyService.Get<IOpenFiles>().OpenAnyfile(msg.Value);
            }
        }

        internal static Task ShowMessage(string message)
        {
            return ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", message, "OK");
        }
        #endregion
    }
}

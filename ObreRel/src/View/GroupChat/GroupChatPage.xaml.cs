/*
 * Runs one group's chat screen, with text, attachments, pictures and voice messages. The
 * constructor fills the attachment menu, sets up the recorder, starts the SignalR client and binds
 * the connection and typing labels to it, then calls Chat to load the messages. Chat and every
 * send path go through the ChatGroupVM held in BindingContext, which may be a separate object from
 * the SignalRClient field. Loading and each send post a "scroll" message that this page also
 * subscribes to. OnDisappearing and OnAppearing close and restart the connection through a static
 * flag on ChatGroupVM.
 */
using Plugin.AudioRecorder;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.GroupChat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupChatPage : ContentPage
    {
        /// <summary>
        /// Built on the API base URL plus "signalr/hubs". It is started in the constructor and in
        /// OnAppearing, feeds the connection and typing labels, and receives every Typing call from
        /// the message box.
        /// </summary>
        public ChatGroupVM SignalRClient = new ChatGroupVM(Utilities.API_URL + "signalr/hubs");
        private ToolbarItem CreateNewTask;
        private ToolbarItem Attach;
        private String FromUser;
        /// <summary>
        /// Maps each picker label to the key that attachPicker_SelectedIndexChanged branches on;
        /// the keys used are 0, 1, 3, 4 and 5.
        /// </summary>
        private Dictionary<string, int> AttachList;
        private global::SQLite.SQLiteConnection sqlconn;
        public static MRestService WScaller;
        private SQlLiteDataSource sql;
        private ObservableCollection<MessageDetials> TextContainer = new ObservableCollection<MessageDetials>();
        private ObservableCollection<MessageDetials> mm;
        private String selectedAttach;
        /// <summary>
        /// Key of the most recent picker choice, looked up from AttachList each time the selection
        /// changes.
        /// </summary>
        private int key;
        private int GroupID;
        private ChatGroupVM viewmodel;
        private AudioRecorderService recorder;
        /// <summary>
        /// Recording state for RecordAudio: non-null from the start of a recording until the stop
        /// branch clears it, which is how a tap chooses between starting and stopping.
        /// </summary>
        private Task audioRecordTask;
        /// <summary>
        ///Group chat
        /// </summary>
        public GroupChatPage(int groupID, string title)
        {
            // Shared SQLite source; Chat loads messages only when it reports that it holds data.
            sql = SQlLiteDataSource.SQlLiteDataSourceTon;
            InitializeComponent();
            WScaller = new MRestService();
            GroupID = groupID;

            // One assignment sets both the header label and the page title.
            this.chatname.Text = this.Title = title;
            // On iOS a different input area is shown; Msg_TextChanged reads MsgiOS there and Msg
            // on every other platform.
            if (Device.OS == TargetPlatform.iOS)
            {
                this.bordergroup.IsVisible = false;
                this.stack.IsVisible = true;
            }

            // The picker shows these labels, and the selection handler maps the chosen label back
            // to its key.
            AttachList = new Dictionary<string, int>{
                {"Attach File",0 },
                {"Send Image",1 },
                { "Send Image by Camera", 3},
                {"Show Group Details",4 },
                {"Delete Group",5 }
            };

            foreach (var item in AttachList.Keys)   
            {
                attachPicker.Items.Add(item);
            }

            recorder = new Plugin.AudioRecorder.AudioRecorderService()
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15)
            };
            // This assignment replaces the recorder built just above, so these are the settings in
            // effect: a recording ends itself after 15 seconds in total, and the silence window is
            // 2 seconds.
            recorder = new Plugin.AudioRecorder.AudioRecorderService()
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };

            // attachments
            Attach = new ToolbarItem();
            Attach.Text = "Add attatch";
            Attach.Icon = "attatch.png";
            // Focusing the picker opens its list; the choice is then handled by
            // attachPicker_SelectedIndexChanged.
            Attach.Clicked += (sender, e) =>
            {
                this.attachPicker.Focus();
            };

            this.ToolbarItems.Add(Attach);

            //End Attachments

            var tapmic = new TapGestureRecognizer();
            // Each tap on the record image calls RecordAudio, which starts a recording on one tap
            // and stops and sends it on the next.
            tapmic.Tapped += Button_Clicked;
            recording.GestureRecognizers.Add(tapmic);


            // The constructor does not wait for the connection; the continuation only reports how
            // the start went.
            SignalRClient.Start().ContinueWith(task =>
            {
                // The continuation runs off the main thread, so the alerts are shown on it.
                if (task.IsFaulted)
                {
                    // task.Exception is an AggregateException, so the text shown is the
                    // aggregate's message, not necessarily the inner error's.
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "An error occurred when trying to connect to SignalR: " + task.Exception.Message, "OK"));
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() => DisplayAlert("Done", "Connected to SignalR.", "OK"));
                }
            });

            // The label's text, colour and visibility follow the SignalR client's connection
            // properties.
            connectionLabel.BindingContext = SignalRClient;
            connectionLabel.SetBinding(Label.TextProperty, "ConnectionText");
            connectionLabel.SetBinding(VisualElement.BackgroundColorProperty, "ConnectionColor");
            connectionLabel.SetBinding(VisualElement.IsVisibleProperty, "ConnectionView");

            //Typing status
            typing.BindingContext = SignalRClient;
            typing.SetBinding(Label.TextProperty, "Writing");
            // Chat is async void, so the constructor returns before the messages have loaded.
            Chat();
        }

        protected override void OnDisappearing()
        {
            // An already disconnected client is left alone. Otherwise the static flag is set and
            // the static close routine runs; both belong to ChatGroupVM, not to this page's
            // instance.
            if (SignalRClient.ConnectionState != Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
            {
                ChatGroupVM.isdisAppering = true;
                ChatGroupVM.Connection_Closed();

            }

            base.OnDisappearing();

        }

        protected override void OnAppearing()
        {
            // The flag is cleared just before the check, so here a restart depends only on the
            // connection being Disconnected.
            ChatGroupVM.isdisAppering = false;
            if ((SignalRClient.ConnectionState == Microsoft.AspNet.SignalR.Client.ConnectionState.Disconnected)
                      && !ChatGroupVM.isdisAppering)
            {
                SignalRClient.Start();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Shows the spinner, loads this group's messages through the view model, registers the
        /// scroll handlers, then scrolls to the end if the list has items. Any exception hides the
        /// spinner and is dropped.
        /// </summary>
        public async void Chat()
        {
            try
            {
                this.loadNotifiy.IsRunning = true;
                this.loadNotifiy.IsVisible = true;
                // Messages load only when local SQLite data exists and the stored user is
                // activated.
                if (!sql.EmptyData())
                {
                    if (Utilities.SQlLiteMobileUser.IsActivated)
                    {
                        // Sets the static user id on ToAndByUserTasksVM to the stored account id.
                        ToAndByUserTasksVM.UserID = Utilities.SQlLiteMobileUser.Accid;
                        viewmodel = BindingContext as ChatGroupVM;
                        if (viewmodel != null)
                        {
                            // The chat is loaded before the page reference is handed over and
                            // before the scroll handler that reads Chatlist is registered.
                            await viewmodel.LoadChat(GroupID);
                            viewmodel.Page = this;
                            // An empty list has no last message to scroll to.
                            MessagingCenter.Subscribe<SignalRClient>(
                                 this,
                                 "scroll",
                                 (sender) =>
                                 {
                                     this.groupchatList.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.End, true);
                                 }, null);
                            this.loadNotifiy.IsRunning = false;
                            this.loadNotifiy.IsVisible = false;
                        }

                        // Handles the "scroll" messages this page sends itself after loading and
                        // after each send. The null source accepts any GroupChatPage sender.
                        // Last() needs a non-empty list, which the count check below ensures for
                        // the send made here.
                        MessagingCenter.Subscribe<GroupChatPage>(
 this,
 "scroll",
 (sender) =>
 {
     this.groupchatList.ScrollTo((this.groupchatList.ItemsSource as ObservableCollection<MessageDetials>).Last(), ScrollToPosition.End, true);
 }, null);

                    }
                }
                // The scroll is requested only when the list has at least one item.
                if (((ObservableCollection<MessageDetials>)this.groupchatList.ItemsSource).Count != 0)
                {
                    MessagingCenter.Send<GroupChatPage>(this, "scroll");

                }
            }
            catch (Exception ex)
            {
                // The spinner is hidden on failure as well, and the exception itself is discarded.
                this.loadNotifiy.IsRunning = false;
                this.loadNotifiy.IsVisible = false;

            }

        }

        #region groupView
        private void groupchatList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a row from staying highlighted and lets the same row be
            // chosen again.
            this.groupchatList.SelectedItem = null;
        }

        private void groupchatList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            this.groupchatList.SelectedItem = null;
        }

        private void groupchatList_Refreshing(object sender, EventArgs e)
        {
            // Chat is not awaited, so EndRefresh runs as soon as loading starts, not when it
            // finishes.
            Chat();
            if (this.groupchatList.IsRefreshing == true)
            {
                this.groupchatList.EndRefresh();
            }
        }
        #endregion
        private async void Button_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();
        }


        /// <summary>
        /// Asks for storage, then microphone permission, and does nothing unless both are granted.
        /// Successive calls toggle: one starts a recording, the next stops it, uploads it as a
        /// voice message and scrolls to the end.
        /// </summary>
        private async Task RecordAudio()
        {

            var status = await Utilities.PermissionsCheck(Plugin.Permissions.Abstractions.Permission.Storage, "You will need this permission to save files on your Device");
            if (status == PermissionStatus.Granted)
            {


                var statusmic = await Utilities.PermissionsCheck(Plugin.Permissions.Abstractions.Permission.Microphone, "Microphone Persmission \n you will need that Microphone Persmission");

                if (statusmic == PermissionStatus.Granted)
                {
                    try
                    {
                        if (!recorder.IsRecording && audioRecordTask == null)
                        {
                            // StartRecording returns a task that completes when recording ends, by
                            // the 15-second timeout, by silence or by a second tap. Awaiting it
                            // holds this call open until then; a recording that ended by itself
                            // is then sent as a second tap sends it.
                            audioRecordTask = await recorder.StartRecording();
                            // The record image becomes the stop icon while the recording runs.
                            recording.Source = "stop";
                            await audioRecordTask;
                            // Still non-null means no tap stopped this recording: it ended by
                            // itself, so a second call takes the stop branch (IsCompleted is true)
                            // and sends it. When a tap stopped it, that call has already cleared
                            // the field, so the file is sent once.
                            if (audioRecordTask != null)
                                await RecordAudio();
                        }
                        else
                        {
                            if (recorder.IsRecording || audioRecordTask.IsCompleted)
                            {
                                // A manual stop, or a recording that ended by itself: the icon
                                // switches back, then the recorded file is sent.
                                audioRecordTask = null;
                                await recorder.StopRecording();
                                recording.Source = "record";
                                // Loads the recording into the shared audio player; nothing here
                                // starts playback.
                                CrossSimpleAudioPlayer.Current.Load(recorder.GetAudioFileStream());

                                MultipartFormDataContent form = new MultipartFormDataContent();
                                // These bytes are what the upload sends, labelled "Voice.wav" with
                                // MsgType.Voice to the view model's current chat.
                                var file = Utilities.ReadToEnd(recorder.GetAudioFileStream());
                                form.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
                                 loadNotifiy.IsVisible = true;
                                 loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as ChatGroupVM;
                                if (viewmodel != null)
                                {
                                    await viewmodel.SendAttach(file, viewmodel.CurrChatID, "Voice.wav", MsgType.Voice);
                                    viewmodel.Page = this;
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                                // Scrolls to the end once the voice message has gone out.
                                MessagingCenter.Send<GroupChatPage>(this, "scroll");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw (ex);
                    }
                }
            }
        }
        private void EnterButton_Clicked_1(object sender, EventArgs e)
        {
            // Here the binding context is read as a SignalRClient; if it is not one, nothing
            // happens. LastOrDefault gives null on an empty list.
            var model = BindingContext as SignalRClient;
            if (model != null)
            {
                this.groupchatList.ScrollTo(model.Chatlist.LastOrDefault(), ScrollToPosition.MakeVisible, true);

            }
        }

        /// <summary>
        /// Sends typing status code 1 while the box holds text and code 2 once it is empty, using
        /// the static chat id on ChatGroupVM.
        /// </summary>
        private void Msg_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                if (MsgiOS.Text.Equals(""))
                {
                    SignalRClient.Typing(ChatGroupVM.chatid, 2);
                }
                else
                {
                    SignalRClient.Typing(ChatGroupVM.chatid, 1);
                }
            }
            else
            {
                if (Msg.Text.Equals(""))
                {
                    SignalRClient.Typing(ChatGroupVM.chatid, 2);
                }
                else
                {
                    SignalRClient.Typing(ChatGroupVM.chatid, 1);
                }
            }
        }

        private void Msg_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving the box sends code 2, the same status as an emptied box.
            SignalRClient.Typing(ChatGroupVM.chatid, 2);
        }

        /// <summary>
        /// Runs the chosen menu action, then puts the picker back to no selection. Cancelled
        /// pickers and failed sends report nothing to the user, except for the error alerts in the
        /// image branches.
        /// </summary>
        private async void attachPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Resetting SelectedIndex to -1 fires this handler again; this check makes that second
            // call do nothing.
            if (attachPicker.SelectedIndex != -1)
            {
                selectedAttach = attachPicker.Items[attachPicker.SelectedIndex];

                key = AttachList[selectedAttach];

                if (key == 0)
                {
                    try
                    {
                        // On iOS the "Attach File" choice picks an image instead of a file and
                        // sends its decoded bytes as an attachment named "file".
                        if (Device.OS == TargetPlatform.iOS)
                        {
                            string imageBase64 = await Utilities.SelectImage();
                            if (imageBase64 != null)
                            {
                                byte[] bytes = Convert.FromBase64String(imageBase64);
                                var imageStream = Utilities.ConvertByteToStream(bytes);
                                MultipartFormDataContent form = new MultipartFormDataContent();
                                form.Add(new StreamContent(imageStream), "\"file\"", "file ios");

                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as ChatGroupVM;
                                if (viewmodel != null)
                                {
                                    await viewmodel.SendAttach(bytes, viewmodel.CurrChatID, "file", MsgType.Attachment);
                                    viewmodel.Page = this;
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }

                                MessagingCenter.Send<GroupChatPage>(this, "scrollview");
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Elsewhere, storage permission is checked, an explanation is shown if
                            // the platform asks for one, and the permission is requested; the
                            // result of that request decides what follows.
                            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                            if (status != PermissionStatus.Granted)
                            {
                                if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                                {
                                    await DisplayAlert("St Persmission", "you will need that storage Persmission", "OK");

                                }
                                var results = await CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                                status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                            }
                            if (status == PermissionStatus.Granted)
                            {

                                FileData file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
                                // A cancelled file pick clears the picker and ends the handler.
                                if (file == null)
                                {
                                    attachPicker.SelectedIndex = -1;
                                    return;
                                }

                                Stream stream = new MemoryStream(file.DataArray);
                                MultipartFormDataContent form = new MultipartFormDataContent();
                                // The picked file's bytes are sent under the file's own name as
                                // MsgType.Attachment.
                                var filebyte = Utilities.ReadToEnd(stream);
                                form.Add(new StreamContent(stream), "\"file\"", file.FileName);

                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as ChatGroupVM;
                                if (viewmodel != null)
                                {
                                    await viewmodel.SendAttach(filebyte, viewmodel.CurrChatID, file.FileName, MsgType.Attachment);
                                    viewmodel.Page = this;
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }

                                MessagingCenter.Send<GroupChatPage>(this, "scroll");
                            }
                            else if (status != PermissionStatus.Unknown)
                            {
                                await DisplayAlert("Microphone Denied", "Can not continue, try again.", "OK");
                            }
                        }

                    }
                    catch (InvalidOperationException ie)
                    {
                        // The exception is swallowed, and control still reaches the picker reset
                        // at the end.
                        ie.ToString();
                    }
                }

                else if (key == 1)
                {//send Image
                    // The picture goes to SendImage as its base64 string; a cancelled choice
                    // clears the picker and returns.
                    string imageBase64 = await Utilities.SelectImage();
                    if (imageBase64 == null)
                    {
                        attachPicker.SelectedIndex = -1;
                        return;
                    }

                    try
                    {
                        // Invalid base64 makes this throw; the catch below shows the message on
                        // the root page's Detail page.
                        byte[] bytes = Convert.FromBase64String(imageBase64);
                        var imageStream = Utilities.ConvertByteToStream(bytes);

                        this.viewmodel = BindingContext as ChatGroupVM;
                        if (viewmodel != null)
                        {
                            await viewmodel.SendImage(imageBase64);
                            viewmodel.Page = this;
                        }
                        MessagingCenter.Send<GroupChatPage>(this, "scroll");

                    }
                    catch (Exception ex)
                    {
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }

                }//Finishing the code for sending Image

                else if (key == 3)
                {
                    try
                    {
                        // The same flow as the library image, but the picture comes from the
                        // camera.
                        string imageBase64 = await Utilities.TakeImage();
                        if (imageBase64 == null)
                        {
                            attachPicker.SelectedIndex = -1;
                            return;
                        }

                        byte[] bytes = Convert.FromBase64String(imageBase64);
                        var imageStream = Utilities.ConvertByteToStream(bytes);

                        this.viewmodel = BindingContext as ChatGroupVM;
                        if (viewmodel != null)
                        {
                            await viewmodel.SendImage(imageBase64);

                            viewmodel.Page = this;
                        }
                        MessagingCenter.Send<GroupChatPage>(this, "scroll");

                    }
                    catch (Exception ex)
                    {
                        await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }

                }
                else if (key == 4)
                {
                    // Opens the details page for this group.
                    await Navigation.PushAsync(new GroupDetails(GroupID));
                }

                else if (key == 5)
                {
                    viewmodel = BindingContext as ChatGroupVM;
                    if (viewmodel != null)
                    {
                        // The group is removed through the view model with no confirmation step
                        // here; without a ChatGroupVM binding context nothing happens.
                        await viewmodel.ApplyRemoveGroup(GroupID);
                    }
                }

                // Clearing the selection lets the same menu entry be chosen again next time.
                attachPicker.SelectedIndex = -1;


            }

        }
    }
}

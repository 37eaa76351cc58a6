/*
 * Runs a chat screen for a task. It shows the messages held by the SignalR client set as the
 * page's BindingContext, and it sends typing signals, voice clips, files and camera photos. The
 * constructor builds the attach picker, the recorder and the toolbar item, binds the status labels
 * to the page's own SignalRClient field, and calls Chat. Chat loads the conversation for
 * ToAndByUserTasksVM.TaskOwnerID and subscribes to "scroll" messages. OnAppearing and
 * OnDisappearing start and close the field client's connection. Upload paths turn the content into
 * bytes or base64, show the loadNotifiy spinner while the BindingContext client sends it, and most
 * of them then post "scroll" to jump to the newest row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ImageCircle.Forms.Plugin.Abstractions;
using Microsoft.AspNet.SignalR.Client;
using ObreRel.Helper;
using System.Net.Http;
using ObreRel.Model;
using Plugin.AudioRecorder;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using System.Collections.ObjectModel;
using ObreRel.ViewModel;
using Com.OneSignal;
using ObreRel.Helpers;
using System.Linq;
using SQLite;
using ObreRel.SQLite;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

namespace ObreRel.View.ToUserTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPageForTaskInbox : ContentPage
    {
        ToolbarItem Attach;
        string FromUser;
        SignalRClient viewmodel;
        string selectedAttach;
        int key;
        /// <summary>
        /// Maps each picker label to the action key that attachPicker_SelectedIndexChanged switches
        /// on. The handler looks keys up by the label text, so the order in which the picker lists
        /// them does not matter.
        /// </summary>
        Dictionary<string, int> AttachList;
        SQLiteConnection sqlconn;
        /// <summary>
        /// Static, so every instance of this page replaces the shared instance when it is
        /// constructed.
        /// </summary>
        public static MRestService WScaller;
        ObservableCollection<MessageDetials> mm;
        /// <summary>
        /// This client drives the connection label, the typing label and the connection start and
        /// stop. Chat and the send handlers use whatever SignalRClient is the BindingContext, which
        /// this code never ties to this field.
        /// </summary>
        public SignalRClient SignalRClient = new SignalRClient(Helper.Utilities.API_URL + "signalr/hubs");
        /// <summary>
        /// Only EnterButton_Clicked reads this collection, and this code never adds to it.
        /// </summary>
        ObservableCollection<MessageDetials> TextContainer = new ObservableCollection<MessageDetials>();
        Plugin.AudioRecorder.AudioRecorderService recorder;
        /// <summary>
        /// Shared local store. Chat checks it for a saved mobile user before loading messages.
        /// </summary>
        SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;

        public ChatPageForTaskInbox()
        {
            InitializeComponent();
            WScaller = new MRestService();

            // iOS uses the alternate input row, which holds MsgiOS. That is why Msg_TextChanged
            // reads MsgiOS on that platform.
            if (Device.OS == TargetPlatform.iOS)
            {
                border.IsVisible = false;
                stack.IsVisible = true;
            }
            // Set before Chat runs, so the client is in task-chat mode when LoadChatTask is
            // called.
            SignalRClient.chatTask = true;
            AttachList = new Dictionary<string, int>() { { "Attach File", 0 }, { "Send Image", 1 }, {"Send Image By Camera",2 }};
            foreach (var it in AttachList.Keys)
            {
                attachPicker.Items.Add(it);
            }
            recorder = new Plugin.AudioRecorder.AudioRecorderService
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,  //stop recording after a max timeout (defined below)
                TotalAudioTimeout = TimeSpan.FromSeconds(15) //audio will stop recording after 15 seconds

            };
            // This second instance replaces the one above and is the recorder the page uses. It
            // ends a recording after 15 seconds in total, with a 2-second silence timeout.
            recorder = new Plugin.AudioRecorder.AudioRecorderService
            {
                StopRecordingAfterTimeout = true,  //stop recording after a max timeout (defined below)
                TotalAudioTimeout = TimeSpan.FromSeconds(15), //audio will stop recording after 15 seconds
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)

            };
            Attach = new ToolbarItem()
            {
                Text = "Add attatch",
                Icon = "attatch.png"
            };
            // Focusing the picker opens its option list. The chosen item is then handled in
            // attachPicker_SelectedIndexChanged.
            Attach.Clicked += (sender, e) =>
            {
                attachPicker.Focus();
            };
            this.ToolbarItems.Add(Attach);
            // A tap on the recording image starts a clip, and the next tap stops and sends it.
            // RecordAudio decides which, using audioRecordTask.
            var TapRecord = new TapGestureRecognizer();
            TapRecord.Tapped += Button_Clicked;
            recording.GestureRecognizers.Add(TapRecord);
            // Connection text, colour and visibility come from properties of the field client, so
            // they follow its Start and Connection_Closed calls.
            connectionLabel.BindingContext = SignalRClient;
            connectionLabel.SetBinding(Label.TextProperty, "ConnectionText");
            connectionLabel.SetBinding(VisualElement.BackgroundColorProperty, "ConnectionColor");
            connectionLabel.SetBinding(VisualElement.IsVisibleProperty, "ConnectionView");
            typing.BindingContext = SignalRClient;
            typing.SetBinding(Label.TextProperty, "Writing");
            // Chat is async void and is not awaited, so the constructor returns while the messages
            // are still loading.
            Chat();
        }
        /// <summary>
        /// isdisAppering is set before Connection_Closed so the client can tell a page-driven close
        /// from a dropped connection. Nothing happens when the client is already disconnected.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (SignalRClient.ConnectionState != ConnectionState.Disconnected)
            {
                SignalRClient.isdisAppering = true;
                SignalRClient.Connection_Closed();
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// The flag is cleared before the check, so an earlier disappearance never stops the
        /// reconnect. Start runs only when the field client reports Disconnected.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as SignalRClient)?.Activate();
            SignalRClient.isdisAppering = false;
            if (SignalRClient.ConnectionState == ConnectionState.Disconnected && !SignalRClient.isdisAppering)
            {
                SignalRClient.Start();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// Each call, including every pull-to-refresh, subscribes to both scroll messages again.
        /// The spinner is hidden only after a successful load through a BindingContext client, or
        /// in the catch.
        /// </summary>
        public async void Chat()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                // Loads nothing unless the SQLite store holds a user and that user is activated.
                // In that case only the page-level scroll subscription below is set up.
                if (!sql.EmptyData() && Helper.Utilities.SQlLiteMobileUser.IsActivated)
                {
                    ToAndByUserTasksVM.UserID = Helper.Utilities.SQlLiteMobileUser.Accid;

                    // The BindingContext client, not the SignalRClient field, loads and holds
                    // Chatlist. A page with no SignalRClient context skips loading and keeps the
                    // spinner running.
                    viewmodel = this.BindingContext as SignalRClient;


                    if (viewmodel != null)
                    {
                        // Setting PageInbox and InboxScreen after the load links the client to
                        // this page for later updates.
                        await viewmodel.LoadChatTask(ToAndByUserTasksVM.TaskOwnerID);
                        viewmodel.PageInbox = this;
                        SignalRClient.InboxScreen = true;
                        // This handles "scroll" messages sent by a SignalRClient and scrolls to
                        // that client's last message, if any.
                        MessagingCenter.Subscribe<SignalRClient>(this, "scroll", (sender) =>
                        {
                            ChatListView.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.End, true);
                        });
                        loadNotifiy.IsRunning = false;
                        loadNotifiy.IsVisible = false;
                    }
                }
                // This handles "scroll" messages sent by this page and scrolls to the last item of
                // whatever collection the list currently shows; an empty list has none.
                MessagingCenter.Subscribe<ChatPageForTaskInbox>(this, "scroll", (sender) =>
                {
                    ChatListView.ScrollTo(((ChatListView.ItemsSource as ObservableCollection<MessageDetials>)).LastOrDefault(), ScrollToPosition.End, true);
                });
                // Send runs the handler synchronously, so a list with no source throws here and
                // lands in the catch below, which hides the spinner.
                MessagingCenter.Send<ChatPageForTaskInbox>(this, "scroll");

            }
            catch (Exception e)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }
        }

        private void ChatListView_ChildAdded(object sender, ElementEventArgs e)
        {
            DisplayAlert("error", "sfdadsfs d", "ok");
        }

        /// <summary>
        /// Clearing the selection stops rows from staying highlighted. Setting it to null raises
        /// ItemSelected again with no item, and this handler clears it again.
        /// </summary>
        private void ChatListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ChatListView.SelectedItem = null;
        }

        private void ChatListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ChatListView.SelectedItem = null;
        }
        private void ChatListView_Refreshing(object sender, EventArgs e)
        {
            // Chat is not awaited, so EndRefresh runs as soon as Chat reaches its first await,
            // before LoadChatTask finishes.
            Chat();
            if (ChatListView.IsRefreshing == true)
                ChatListView.EndRefresh();
        }
        private void EnterButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                attachPicker.Focus();
                // Last() throws on an empty TextContainer. The empty catch then also skips
                // clearing Msg.Text.
                ChatListView.ScrollTo(TextContainer.Last(), ScrollToPosition.End, false);
                Msg.Text = string.Empty;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends code 2 when the box is empty and code 1 otherwise, for the current chatid. If Text
        /// were null, Equals would throw.
        /// </summary>
        private void Msg_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                if (MsgiOS.Text.Equals(""))
                {
                    SignalRClient.Typing(SignalRClient.chatid, 2);
                }
                else
                    SignalRClient.Typing(SignalRClient.chatid, 1);

            }
            else
            {
                if (Msg.Text.Equals(""))
                {
                    SignalRClient.Typing(SignalRClient.chatid, 2);
                }
                else
                    SignalRClient.Typing(SignalRClient.chatid, 1);
            }
        }

        /// <summary>
        /// Leaving the box sends code 2, the same code as an empty box.
        /// </summary>
        private void Msg_Unfocused(object sender, FocusEventArgs e)
        {
            SignalRClient.Typing(SignalRClient.chatid, 2);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();
        }

        /// <summary>
        /// Storage permission must be granted before the microphone is asked for. If either is
        /// refused, nothing is recorded and no scroll message is sent.
        /// </summary>
        async Task RecordAudio()
        {
            var status = await Helper.Utilities.PermissionsCheck(Plugin.Permissions.Abstractions.Permission.Storage, "You will need this permission to save files on your Device");

            if (status == PermissionStatus.Granted)
            {
                var microphoneStatus = await Helper.Utilities.PermissionsCheck(Plugin.Permissions.Abstractions.Permission.Microphone, "Microphone Persmission \n you will need that Microphone Persmission");

                if (microphoneStatus == PermissionStatus.Granted)
                {
                    // audioRecordTask stays non-null from the start of a clip until the stop
                    // branch clears it. While it is set, a second recording cannot start.
                    if (!recorder.IsRecording && audioRecordTask == null)
                    {


                        Task recordTask = await recorder.StartRecording();

                        // Stored so that the call for the next tap, and the recursive call after
                        // an automatic stop, can find the running recording.
                        audioRecordTask = recordTask;

                        recording.Source = "stop";

                        // Awaiting keeps this handler pending for the whole recording. A second
                        // tap runs a separate call that takes the IsRecording branch; a recording
                        // that ended by itself is sent through that branch too.
                        await recordTask;
                        if (audioRecordTask != null)
                            await RecordAudio();

                    }
                    else if (recorder.IsRecording || audioRecordTask.IsCompleted)
                    {

                        // Cleared before the stop, so the call waiting on the recording resumes,
                        // sees null, and skips the recursive call. Without this the clip would be
                        // sent twice.
                        audioRecordTask = null;
                        // Passing true keeps processing the recorded audio after stopping, so the
                        // audio file can be read below.
                        await recorder.StopRecording(true);
                        recording.Source = "record";
                        var audioPlayer = CrossSimpleAudioPlayer.Current;
                        audioPlayer.Load(recorder.GetAudioFileStream());
                        var content = new MultipartFormDataContent();
                        // The bytes sent come from this read. The multipart content below is built
                        // but not passed to SendAttach.
                        byte[] fileData = Helper.Utilities.ReadToEnd(recorder.GetAudioFileStream());


                        content.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
                        loadNotifiy.IsVisible = true;
                        loadNotifiy.IsRunning = true;
                        viewmodel = BindingContext as SignalRClient;
                        if (viewmodel != null)
                        {
                            // Sent as a Voice message named Voice.wav to the client's current chat
                            // for the task owner. The spinner stays visible when there is no
                            // SignalRClient context.
                            await viewmodel.SendAttach(fileData, viewmodel.CurrChatID, "Voice.wav", MsgType.Voice, ToAndByUserTasksVM.TaskOwnerID);
                            loadNotifiy.IsVisible = false;
                            loadNotifiy.IsRunning = false;
                        }
                    }
                    // Runs after both branches. For a new recording that is only once the clip has
                    // ended and been sent through the recursive call.
                    Xamarin.Forms.MessagingCenter.Send<ChatPageForTaskInbox>(this, "scroll");

                }


            }
        }
        private Task audioRecordTask;

        /// <summary>
        /// LoadChatTask fills Chatlist. LastOrDefault yields null when it is empty, so nothing is
        /// scrolled into view.
        /// </summary>
        private void EnterButton_Clicked_1(object sender, EventArgs e)
        {
            var viewmodel = BindingContext as SignalRClient;
            if (viewmodel != null)
            {
                ChatListView.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.MakeVisible, true);
            }
        }
        /// <summary>
        /// The camera option only runs through re-entry. Choosing it leaves keys 0 and 1 untaken,
        /// then resetting SelectedIndex to -1 at the end raises this event again with key still 2.
        /// </summary>
        private async void attachPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (attachPicker.SelectedIndex != -1)
            {
                selectedAttach = attachPicker.Items[attachPicker.SelectedIndex];
                int ind = attachPicker.SelectedIndex;
                // key stays set after the handler ends, and the -1 pass reads that leftover value.
                key = AttachList[selectedAttach];
                if (key == 0)
                {
                    try
                    {
                        // Key 0 picks an image on iOS and any file on other platforms. Both are
                        // sent as an Attachment.
                        if (Device.OS == TargetPlatform.iOS)
                        {
                            // A null result, when no image is chosen, skips the upload, and the
                            // index is reset at the end.
                            var base64 = await Helper.Utilities.SelectImage();
                            if (base64 != null)
                            {
                                byte[] fileData = Convert.FromBase64String(base64); ;
                                Stream stream = Helper.Utilities.ConvertByteToStream(fileData);
                                var content = new MultipartFormDataContent();
                                content.Add(new StreamContent(stream), "\"file\"", "file ios");
                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as SignalRClient;
                                if (viewmodel != null)
                                {
                                    // The iOS upload is always named "file". This path posts
                                    // "scrollview" rather than "scroll".
                                    await viewmodel.SendAttach(fileData, viewmodel.CurrChatID, "file", MsgType.Attachment, ToAndByUserTasksVM.TaskOwnerID);
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                                MessagingCenter.Send<ChatPageForTaskInbox>(this, "scrollview");

                            }
                        }
                        else
                        {
                            try
                            {
                                var file = await CrossFilePicker.Current.PickFile();
                                // PickFile returns null when the user cancels: nothing is sent.
                                if (file == null) { attachPicker.SelectedIndex = -1; return; }
                                if (!string.IsNullOrEmpty(file.FileName))
                                {
                                    foreach (byte a in file.DataArray)
                                    {
                                        a.ToString();
                                    }
                                }
                                // file.DataArray already holds the whole file. ReadToEnd copies it
                                // out of the stream into the bytes sent below.
                                var stream = new MemoryStream(file.DataArray);
                                var content = new MultipartFormDataContent();
                                byte[] fileData = Helper.Utilities.ReadToEnd(stream);
                                content.Add(new StreamContent(stream), "\"file\"", file.FileName);
                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as SignalRClient;
                                if (viewmodel != null)
                                {
                                    await viewmodel.SendAttach(fileData, viewmodel.CurrChatID, file.FileName, MsgType.Attachment, ToAndByUserTasksVM.TaskOwnerID);
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                                MessagingCenter.Send<ChatPageForTaskInbox>(this, "scroll");
                            }
                            catch (InvalidOperationException ex)
                            {
                                // A picker InvalidOperationException is swallowed. Other
                                // exceptions from either platform path reach the outer catch.
                                ex.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Shows the error on the Detail of the RootPage, taken from
                        // App.CustomePage or else the application's MainPage. The cast throws if
                        // that page is not a RootPage.
                        await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                    }
                }
                else if (key == 1)
                {

                    try
                    {
                        // Key 1 picks a file on every platform. Only InvalidOperationException is
                        // caught here, so any other exception leaves this async void handler.
                        var file = await CrossFilePicker.Current.PickFile();
                        if (file == null) { attachPicker.SelectedIndex = -1; return; }
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            foreach (byte a in file.DataArray)
                            {
                                a.ToString();
                            }
                        }

                        var stream = new MemoryStream(file.DataArray);
                        var content = new MultipartFormDataContent();
                        byte[] fileData = Helper.Utilities.ReadToEnd(stream);
                        content.Add(new StreamContent(stream), "\"file\"", file.FileName);
                        loadNotifiy.IsVisible = true;
                        loadNotifiy.IsRunning = true;
                        viewmodel = BindingContext as SignalRClient;
                        if (viewmodel != null)
                        {
                            await viewmodel.SendAttach(fileData, viewmodel.CurrChatID, file.FileName, MsgType.Attachment, ToAndByUserTasksVM.TaskOwnerID);
                            loadNotifiy.IsVisible = false;
                            loadNotifiy.IsRunning = false;
                        }
                        MessagingCenter.Send<ChatPageForTaskInbox>(this, "scroll");

                    }
                    catch (InvalidOperationException ex)
                    {
                        ex.ToString();
                    }
                }
            }
            else if (key == 2)
            {
                try
                {
                    // A null result, when no photo is taken, resets the index and returns without
                    // scrolling.
                    string base64 = await Helper.Utilities.TakeImage();
                    if (base64 != null)
                    {
                        byte[] fileData = Convert.FromBase64String(base64);
                        Stream stream = Helper.Utilities.ConvertByteToStream(fileData);
                        viewmodel = BindingContext as SignalRClient;
                        if (viewmodel != null)
                        {
                            // Photos are sent as a base64 string through SendTaskImage, not as
                            // bytes through SendAttach.
                            await viewmodel.SendTaskImage(base64);
                            viewmodel.PageInbox = this;
                            // Last() throws on an empty Chatlist. The catch below reports that
                            // through the alert.
                            ChatListView.ScrollTo(viewmodel.Chatlist.Last(), ScrollToPosition.End, true);
                        }
                    }
                    else
                    {
                        attachPicker.SelectedIndex = -1;
                        return;
                    }
                    Xamarin.Forms.MessagingCenter.Send<ChatPageForTaskInbox>(this, "scroll");
                }
                catch (Exception ex)
                {
                    // Camera and send errors appear in the same alert that key 0 uses.
                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
                }
            }
            // Resetting lets the same option be chosen again. When key is 2, this assignment
            // re-raises the event and runs the camera branch before the outer call finishes.
            attachPicker.SelectedIndex = -1;


        }
    }
}

/*
 * Runs one task chat screen over a SignalR-backed view model and handles its input. The
 * constructor fills the attachment picker, sets up the recorder and toolbar button, binds the
 * status labels and starts Chat(), which loads the conversation and scrolls to the newest message.
 * OnAppearing and OnDisappearing start and close the connection as the page comes and goes. Text
 * edits report typing state, taps on the record image start or stop a voice note, and picker
 * choices pick a file, gallery image or camera photo. Each of these is then sent through the view
 * model found in BindingContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using Microsoft.AspNet.SignalR.Client;
using Plugin.AudioRecorder;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using SQLite;
using ObreRel.Helper;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.UiCustom;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace ObreRel.View.ContactsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPageForTaskSent : ContentPage
    {
        private ToolbarItem Attach;
        private string FromUser;
        /// <summary>
        /// Maps each picker label to the key that attachPicker_SelectedIndexChanged switches on: 0
        /// file, 1 gallery image, 2 camera.
        /// </summary>
        private Dictionary<string, int> AttachList;
        /// <summary>
        /// A separate instance from the one the XAML sets as BindingContext; the status labels and
        /// typing calls use this one, while loading and sending use the BindingContext one.
        /// </summary>
        public SignalRClient SignalRClient = new SignalRClient(Utilities.API_URL + "signalr/hubs");
        private SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
        SQLiteConnection sqlconn;
        private ObservableCollection<MessageDetials> mm;
        /// <summary>
        /// Set from the picker's current label and reused on each selection.
        /// </summary>
        private string selectedAttach;
        private int key;
        private ObservableCollection<MessageDetials> TextContainer = new ObservableCollection<MessageDetials>();
        private SignalRClient viewmodel;
        private AudioRecorderService recorder;
        /// <summary>
        /// Finishes when recording stops, whether by StopRecording, silence or the total timeout.
        /// </summary>
        private Task audioRecordTask;

        public ChatPageForTaskSent()
        {
            InitializeComponent();
            // On iOS the bordered custom editor is hidden and the plain MsgiOS editor is shown
            // instead; both bind to ChatMessage, so only the visible one receives input.
            if (Device.OS == TargetPlatform.iOS)
            {
                border.IsVisible = false;
                stack.IsVisible = true;
            }
            SignalRClient.chatTask = true;

            AttachList = new Dictionary<string, int>() {
                    { "Attach File", 0 },
                     {"Send Image", 1 },
                    {"Send Image By Camera", 2 }
                };
            foreach (var item in AttachList.Keys)
            {
                // Picker rows follow the dictionary's keys, so the index chosen maps back to its
                // key through the label text.
                attachPicker.Items.Add(item);
            }
            //Recorder
            recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15)
            };

            //Recorder
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };

            Attach = new ToolbarItem
            {
                Text = "Add attatch",
                Icon = "attatch.png",
            };
            // The picker is hidden, so focusing it is what opens its choice list.
            Attach.Clicked += delegate
            {
                attachPicker.Focus();
            };
            ToolbarItems.Add(Attach);

            // Taps on the page's record image go to RecordAudio as well as to the view model's
            // Record command set in XAML.
            var recordTap = new TapGestureRecognizer();
            recordTap.Tapped += Button_Clicked;
            recording.GestureRecognizers.Add(recordTap);

            // The XAML gives these labels a binding to SignalRClient, but that is replaced here by
            // the field instance and explicit property bindings.
            connectionLabel.BindingContext = SignalRClient;
            connectionLabel.SetBinding(Label.TextProperty, "ConnectionText");
            connectionLabel.SetBinding(BackgroundColorProperty, "ConnectionColor");
            connectionLabel.SetBinding(IsVisibleProperty, "ConnectionView");

            typing.BindingContext = SignalRClient;
            typing.SetBinding(Label.TextProperty, "Writing");

            // Not awaited, because Chat is async void; the constructor returns before loading
            // ends.
            Chat();
        }

        protected override void OnDisappearing()
        {
            // The connection is closed only when it is not already disconnected, and the flag is
            // set first so the close is seen as the page leaving.
            if (SignalRClient.ConnectionState != ConnectionState.Disconnected)
            {
                SignalRClient.isdisAppering = true;
                SignalRClient.Connection_Closed();
            }
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // The flag is cleared before the check, so a disconnected client is always restarted
            // when the page shows again.
            (BindingContext as SignalRClient)?.Activate();
            SignalRClient.isdisAppering = false;
            if (SignalRClient.ConnectionState == ConnectionState.Disconnected && !SignalRClient.isdisAppering)
            {
                SignalRClient.Start();
            }
            base.OnAppearing();
        }

        /// <summary>
        /// The conversation loads only when local data exists and the stored user is activated. If
        /// either check fails, only the scroll at the end runs. Any exception, including Last() on
        /// an empty list, hides the loading indicator and is swallowed.
        /// </summary>
        public async void Chat()
        {
            loadNotifiy.IsRunning = true;
            loadNotifiy.IsVisible = true;
            try
            {
                if (!sql.EmptyData() && Utilities.SQlLiteMobileUser.IsActivated)
                {
                    ToAndByUserTasksVM.UserID = Utilities.SQlLiteMobileUser.Accid;
                    viewmodel = BindingContext as SignalRClient;
                    if (viewmodel != null)
                    {
                        // Loads the chat for SendToID and then gives the view model this page, so
                        // later messages can be tied to it.
                        await viewmodel.LoadChatTask(SignalRClient.SendToID);
                        viewmodel.PageSent = this;
                        SignalRClient.SentScreen = true;
                        // Lets the view model ask the page to scroll to its newest message with a
                        // "scroll" message (an empty list has none).
                        MessagingCenter.Subscribe<SignalRClient>(this, "scroll", (sender) =>
                        {
                            ChatListView.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.End, true);
                        }, null);

                        loadNotifiy.IsRunning = false;
                        loadNotifiy.IsVisible = false;
                    }
                }

                #region Subscribe
                // Subscribes to the page's own "scroll" message and then sends it at once, so the
                // list jumps to its last item after loading.
                MessagingCenter.Subscribe<ChatPageForTaskSent>(this, "scroll", (sender) =>
                {
                    ChatListView.ScrollTo((ChatListView.ItemsSource as ObservableCollection<MessageDetials>).Last(), ScrollToPosition.End, true);
                }, null);
                MessagingCenter.Send(this, "scroll");
                #endregion

            }
            catch (Exception)
            {
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
            }
        }

        void ChatListView_ChildAdded(object sender, ElementEventArgs e)
        {
            DisplayAlert("error", "sfdadsfs d", "ok");
        }
        /// <summary>
        /// Clearing the selection stops rows staying highlighted and lets the same row fire again.
        /// Setting null raises this event again with no item.
        /// </summary>
        void ChatListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ChatListView.SelectedItem = null;
        }

        void ChatListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ChatListView.SelectedItem = null;
        }

        void ChatListView_Refreshing(object sender, EventArgs e)
        {
            // Chat is async void, so EndRefresh runs at once and does not wait for the reload to
            // finish.
            Chat();
            if (ChatListView.IsRefreshing)
            {
                ChatListView.EndRefresh();
            }
        }

        void EnterButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                attachPicker.Focus();

                // Last() throws on an empty TextContainer; the empty catch swallows that, so Msg
                // is not cleared in that case.
                ChatListView.ScrollTo(TextContainer.Last(), ScrollToPosition.End, false);
                Msg.Text = string.Empty;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads whichever editor the platform shows, MsgiOS on iOS and Msg elsewhere. It sends 1
        /// while there is text and 2 when the editor is empty; unfocusing also sends 2.
        /// </summary>
        void Msg_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Device.OS == TargetPlatform.iOS)
            {
                if (MsgiOS.Text.Equals(""))
                {
                    SignalRClient.Typing(SignalRClient.chatid, 2);
                    return;
                }
                SignalRClient.Typing(SignalRClient.chatid, 1);
                return;
            }
            if (Msg.Text.Equals(""))
            {
                SignalRClient.Typing(SignalRClient.chatid, 2);
                return;
            }
            SignalRClient.Typing(SignalRClient.chatid, 1);
        }

        void Msg_Unfocused(object sender, FocusEventArgs e)
        {
            SignalRClient.Typing(SignalRClient.chatid, 2);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();
        }


        /// <summary>
        /// Storage and then microphone permission must both be granted, or nothing happens. The
        /// first tap starts recording and shows the stop icon, and the await holds until recording
        /// ends. The next tap while recording stops it, plays it back locally, and sends the bytes
        /// as a voice attachment; a recording that ended by itself is sent the same way.
        /// </summary>
        private async Task RecordAudio()
        {
            try
            {
                var status =
                    await Utilities.PermissionsCheck(Permission.Storage,
                        "You will need this permission to save files on your Device");
                if (status == PermissionStatus.Granted)
                {
                    status = await Utilities.PermissionsCheck(Permission.Microphone,
                        "Microphone Persmission \n you will need that Microphone Persmission");
                    if (status == PermissionStatus.Granted)
                    {
                        // The else branch runs on a second tap while recording, or when a
                        // recording that ended by itself (silence or the timeout) is still unsent.
                        if (!recorder.IsRecording && audioRecordTask == null)
                        {
                            audioRecordTask = await recorder.StartRecording();

                            recording.Source = "stop";
                            await audioRecordTask;
                            if (audioRecordTask != null)
                                await RecordAudio();
                        }
                        else
                        {
                            if (recorder.IsRecording || audioRecordTask.IsCompleted)
                            {
                                audioRecordTask = null;
                                await recorder.StopRecording(true);
                                recording.Source = "record";
                                var player = CrossSimpleAudioPlayer.Current;
                                // GetAudioFileStream is called again for each use, so playback,
                                // the byte copy and the form content each get their own stream.
                                player.Load(recorder.GetAudioFileStream());
                                player.Play();
                                var msg = new MultipartFormDataContent();

                                var audiostream = recorder.GetAudioFileStream();

                                byte[] soundbytes = Utilities.ReadToEnd(audiostream);
                                msg.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as SignalRClient;
                                if (viewmodel != null)
                                {
                                    // The loading indicator is cleared only when the
                                    // BindingContext view model exists.
                                    await viewmodel.SendAttach(soundbytes, viewmodel.CurrChatID, "Voice.wav", MsgType.Voice, SignalRClient.SendToID);
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                                soundbytes = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }



        /// <summary>
        /// LastOrDefault gives null for an empty list rather than throwing.
        /// </summary>
        private void EnterButton_Clicked_1(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SignalRClient;
            if (viewModel != null)
            {
                ChatListView.ScrollTo(viewModel.Chatlist.LastOrDefault(), ScrollToPosition.MakeVisible, true);
            }
        }



        async void attachPicker_SelectedIndexChanged(object sender, EventArgs e)
        {

            // Resetting SelectedIndex to -1 at the end raises this event again; this guard makes
            // that second call do nothing and lets the same choice be picked again.
            if (attachPicker.SelectedIndex != -1)
            {
                selectedAttach = attachPicker.Items[attachPicker.SelectedIndex];
                key = AttachList[selectedAttach];
                if (key == 0)
                {
                    try
                    {
                        if (Device.OS == TargetPlatform.iOS)
                        {
                            // On iOS "Attach File" goes through image selection: the Base64 result
                            // is decoded and sent as an attachment named "file".
                            var imageString = await Utilities.SelectImage();
                            if (imageString != null)
                            {
                                try
                                {
                                    byte[] imageArray = Convert.FromBase64String(imageString);
                                    var file = Utilities.ConvertByteToStream(imageArray);

                                    var msg = new MultipartFormDataContent();

                                    var fileContent = new StreamContent(file);
                                    msg.Add(fileContent, "\"file\"", "file ios");

                                    loadNotifiy.IsVisible = true;
                                    loadNotifiy.IsRunning = true;
                                    viewmodel = BindingContext as SignalRClient;
                                    if (viewmodel != null)
                                    {
                                        await viewmodel.SendAttach(imageArray, viewmodel.CurrChatID, "file", MsgType.Attachment, SignalRClient.SendToID);
                                        loadNotifiy.IsVisible = false;
                                        loadNotifiy.IsRunning = false;
                                    }
                                    MessagingCenter.Send(this, "scrollview");
                                }
                                catch (Exception ex)
                                {
                                    await
                                       ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail
                                           .DisplayAlert("Task Manager", ex.Message, "OK");
                                }
                            }
                        }
                        else
                        {
                            // Elsewhere the file picker supplies the bytes, and the original file
                            // name is kept for the attachment. A null result means the user
                            // cancelled, and nothing is sent.
                            var file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();

                            if (file != null)
                            {
                                Stream fileesteram = new MemoryStream(file.DataArray);

                                var msg = new MultipartFormDataContent();

                                byte[] fileBytes = Utilities.ReadToEnd(fileesteram);

                                var fileContent = new StreamContent(fileesteram);
                                msg.Add(fileContent, "\"file\"", file.FileName);

                                loadNotifiy.IsVisible = true;
                                loadNotifiy.IsRunning = true;
                                viewmodel = BindingContext as SignalRClient;
                                if (viewmodel != null)
                                {
                                    await viewmodel.SendAttach(fileBytes, viewmodel.CurrChatID, file.FileName, MsgType.Attachment, SignalRClient.SendToID);
                                    
                                    loadNotifiy.IsVisible = false;
                                    loadNotifiy.IsRunning = false;
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        ex.ToString();
                    }
                }

                if (key == 1)
                {
                    try
                    {
                        // The Base64 string goes to SendTaskImage unchanged; the decoded bytes and
                        // stream are not what gets sent.
                        var imageString = await Utilities.SelectImage();
                        if (imageString != null)
                        {
                            byte[] bytessoueces = Convert.FromBase64String(imageString);

                            var stream = Utilities.ConvertByteToStream(bytessoueces);

                            viewmodel = BindingContext as SignalRClient;

                            if (viewmodel != null)
                            {
                                // Sending the image and then scrolling to Chatlist.Last() needs at
                                // least one message in the list.
                                await viewmodel.SendTaskImage(imageString);
                                viewmodel.PageSent = this;
                                ChatListView.ScrollTo(viewmodel.Chatlist.Last(), ScrollToPosition.End, false);
                            }
                        }
                        else
                        {
                            // A null image string means selection was cancelled. The index is
                            // cleared here and again below.
                            attachPicker.SelectedIndex = -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        await
                           ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail
                               .DisplayAlert("Task Manager", ex.Message, "OK");
                    }

                }
                if (key == 2)//Camera
                {
                    try
                    {
                        // Same flow as the gallery case, but the Base64 string comes from the
                        // camera.
                        var imageString = await Utilities.TakeImage();
                        if (imageString != null)
                        {
                            byte[] bytessoueces = Convert.FromBase64String(imageString);

                            var stream = Utilities.ConvertByteToStream(bytessoueces);


                            viewmodel = BindingContext as SignalRClient;

                            if (viewmodel != null)
                            {
                                await viewmodel.SendTaskImage(imageString);
                                viewmodel.PageSent = this;
                                ChatListView.ScrollTo(viewmodel.Chatlist.Last(), ScrollToPosition.End, false);
                            }
                        }
                        else
                        {
                            attachPicker.SelectedIndex = -1;
                        }
                    }
                    catch (Exception ex)
                    {
                        await
                           ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail
                               .DisplayAlert("Task Manager", ex.Message, "OK");
                    }

                }

                attachPicker.SelectedIndex = -1;
            }

        }

        /// <summary>
        /// Copies a stream into an exactly sized byte array. A seekable stream is read from
        /// position 0 and its position is put back afterwards; any other stream is read from where
        /// it is. The buffer starts at 4096 bytes and doubles when full.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills only the free tail of the buffer. When the buffer is full, the
                // count requested is 0, so Read returns 0 and ends the loop.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer is checked with one ReadByte to see if data remains. For a
                    // 5000-byte stream, 4096 bytes fill the buffer, the probe returns byte 4097,
                    // the buffer grows to 8192 with that byte stored, and 903 more bytes bring the
                    // total to 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            // The probed byte has already been taken from the stream, so it must
                            // be written at totalBytesRead and counted, or it would be lost.
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // The result is trimmed to the bytes read, so the 5000-byte example returns 5000
                // bytes. A stream of exactly 4096 bytes returns the buffer as it is, and an empty
                // stream returns a zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Runs even when Read throws, so the caller's position comes back either way.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }
    }
}

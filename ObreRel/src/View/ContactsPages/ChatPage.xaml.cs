/*
 * Shows a one-to-one chat with the account given to the constructor, and lets the user send typed
 * status, voice clips, files, images and tasks to it. Two chat clients are in play. The page
 * creates its own SignalRClient field, which drives the connection and typing labels and is
 * started and closed in OnAppearing and OnDisappearing. A SignalRClient taken from BindingContext
 * loads the history and sends the attachments. Chat loads the messages, and the recording image
 * and the attach picker feed RecordAudio and attachPicker_SelectedIndexChanged, which hand bytes
 * to that BindingContext client and then send "scrollview" so the list jumps to the newest
 * message.
 */
using Microsoft.AspNet.SignalR.Client;
using Plugin.AudioRecorder;
using Plugin.Permissions.Abstractions;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ObreRel.DataSource;
using ObreRel.Helper;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.SQLite;
using ObreRel.ViewModel;
using ObreRel.View.SideMenu;
using ObreRel.UiCustom;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.IO;
using ObreRel.View;
using ObreRel.View.NewTask;

namespace ObreRel.View.ContactsPages
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatPage : ContentPage
	{
		ToolbarItem CreateNewTask;
		ToolbarItem Attach;
		string FromUser;

		/// <summary>
		/// Maps each picker label to the key that attachPicker_SelectedIndexChanged branches on (0
		/// to 3); the selected label string is looked up here, so a label must match its key
		/// exactly.
		/// </summary>
		private Dictionary<string, int> AttachList;
		global::SQLite.SQLiteConnection sqlconn;
		private ObservableCollection<MessageDetials> TextContainer = new ObservableCollection<MessageDetials>();
		SQlLiteDataSource sql = SQlLiteDataSource.SQlLiteDataSourceTon;
		public static MRestService WScaller;
		ObservableCollection<MessageDetials> mm;
		string selectedAttach;
		int key;
		int SentToID;

		/// <summary>
		/// Built per page from Utilities.API_URL plus "signalr/hubs"; its properties feed
		/// connectionLabel and typing through bindings.
		/// </summary>
		public SignalRClient SignalRClient = new SignalRClient(Utilities.API_URL + "signalr/hubs");
		SignalRClient viewmodel;
		Plugin.AudioRecorder.AudioRecorderService recorder;
		string url;
		private Stream streamToReadFrom;
		private HttpResponseMessage response;
		/// <summary>
		/// Non-null from the start of a recording until the stop branch of RecordAudio clears it;
		/// together with recorder.IsRecording it decides whether a tap starts or stops recording.
		/// </summary>
		Task audioRecordTask;
		public ChatPage()
		{
		}

		/// <summary>
		/// id is the recipient's account id, used for loading, sending and task lookup; MsgTo
		/// becomes both the page title and the chatname label.
		/// </summary>
		public ChatPage(int id, string MsgTo)
		{
			InitializeComponent();
			WScaller = new MRestService();
		
			SentToID = id;
			chatname.Text = this.Title = MsgTo;
			SignalRClient.SendToID = SentToID;
			// iOS uses a different input layout; Msg_TextChanged likewise reads MsgiOS on iOS and
			// Msg on other platforms.
			if (Device.OS == TargetPlatform.iOS)
			{
				border.IsVisible = false;
				stack.IsVisible = true;
			}
			AttachList = new Dictionary<string, int>()
			{
				 { "Attach File" , 0 },
				 { "Send Image" , 1 },
				 { "Attach Task" , 2 },
				  { "Send Image By Camera" , 3 },
			};
			// Labels are added in dictionary order, but dispatch never relies on the index, only
			// on looking the label back up in AttachList.
			foreach (string attach in AttachList.Keys)
			{
				attachPicker.Items.Add(attach);
			}
			recorder = new AudioRecorderService
			{
				StopRecordingOnSilence = true,
				StopRecordingAfterTimeout = true,
				TotalAudioTimeout = TimeSpan.FromSeconds(15)
			};
			// Only this second instance stays in recorder, so its settings apply: a recording ends
			// after 15 seconds in total, with 2 seconds set as the silence timeout.
			recorder = new AudioRecorderService
			{
				StopRecordingAfterTimeout = true,
				TotalAudioTimeout = TimeSpan.FromSeconds(15),
				AudioSilenceTimeout = TimeSpan.FromSeconds(2)
			};


			ChatListView.BeginRefresh();

			Attach = new ToolbarItem
			{
				Text = "Add attatch",
				Icon = "attatch.png"
			};
			CreateNewTask = new ToolbarItem
			{
				Text = "Add New Task",
				Icon = "AddTask.png",
			};
			// Focusing the picker opens its option list; the choice is handled by
			// attachPicker_SelectedIndexChanged.
			Attach.Clicked += (object sender, EventArgs e) =>
			{
				 // Attach new files
				attachPicker.Focus();
			};

			CreateNewTask.Clicked += (sender, e) =>
			{
				Navigation.PushAsync(new AddNewTask());
			};

			ToolbarItems.Add(CreateNewTask);
			ToolbarItems.Add(Attach);

			// Each tap on the recording image goes through Button_Clicked to RecordAudio. The
			// first tap starts a recording and the next tap stops and sends it.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += Button_Clicked;
			recording.GestureRecognizers.Add(tapGestureRecognizer);
	
			// These labels follow ConnectionText, ConnectionColor, ConnectionView and Writing on
			// the page's own client, not on the BindingContext one.
			connectionLabel.BindingContext = SignalRClient;
			connectionLabel.SetBinding(Label.TextProperty, "ConnectionText");
			connectionLabel.SetBinding(BackgroundColorProperty, "ConnectionColor");
			connectionLabel.SetBinding(IsVisibleProperty, "ConnectionView");


			typing.BindingContext = SignalRClient;
			typing.SetBinding(Label.TextProperty, "Writing");  

			// MessagingCenter calls subscribers synchronously, so when Chat sends "scroll" on an
			// empty list, the exception from Last() is raised inside Chat's try and is caught
			// there.
			MessagingCenter.Subscribe<ChatPage>(this, "scroll", (sender) => {
				ChatListView.ScrollTo((ChatListView.ItemsSource as ObservableCollection<MessageDetials>).Last(), ScrollToPosition.End, true);
			});
            Chat();
		}
		/// <summary>
		/// History is loaded only when SQLite holds data and the stored mobile user is activated.
		/// It comes from the BindingContext client when there is one, and otherwise from the
		/// private messages in SQLite. Being async void, callers cannot await it.
		/// </summary>
		public async void Chat()
		{
			try
			{
				loadNotifiy.IsRunning = true;
				loadNotifiy.IsVisible = true;
				if (!sql.EmptyData() && Utilities.SQlLiteMobileUser.IsActivated)
				{
					// The task view model's user id is set to the logged-in account before
					// anything is loaded.
					ToAndByUserTasksVM.UserID = Utilities.SQlLiteMobileUser.Accid;

					viewmodel = this.BindingContext as SignalRClient;
					if (viewmodel != null)
					{
						await viewmodel.LoadChat(SentToID);

						viewmodel.Page = this;

						SignalRClient.SentScreen = true;
						// Handles "scroll" sent by a SignalRClient by jumping to that client's
						// last chat entry; LastOrDefault yields null on an empty list.
						MessagingCenter.Subscribe<SignalRClient>(this, "scroll", (sender) =>
						{
							ChatListView.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.End, true);
						});

						loadNotifiy.IsRunning = false;
						loadNotifiy.IsVisible = false;
					}
					else
					{
						var user = sql.GetPRIVMessages(SentToID, Utilities.SQlLiteMobileUser.Accid);

						ChatListView.ItemsSource = user;
					}
				}
				// Runs on every path, including when nothing was loaded, so the spinner never
				// stays on after a normal return.
				loadNotifiy.IsRunning = false;
				loadNotifiy.IsVisible = false;
				MessagingCenter.Subscribe<ChatPage>(this, "scrollview", (sender) =>
				{
                    ChatListView.ScrollTo((ChatListView.ItemsSource as ObservableCollection<MessageDetials>).Last(), ScrollToPosition.End, true);
				});
				// Both messages scroll to the newest item; any failure here, such as an empty
				// list, only hides the spinner in the catch.
				MessagingCenter.Send(this, "scrollview");
				MessagingCenter.Send(this, "scroll");
			}
			catch (Exception e)
			{
				loadNotifiy.IsRunning = false;
				loadNotifiy.IsVisible = false;
			}
		}
		/// <summary>
		/// isdisAppering is set before Connection_Closed so the client sees the close as page
		/// departure. Exceptions are swallowed, and base.OnDisappearing is then skipped.
		/// </summary>
		protected override void OnDisappearing()
		{
			try
			{
				if (SignalRClient.ConnectionState != ConnectionState.Disconnected)
				{
					SignalRClient.isdisAppering = true;
					SignalRClient.Connection_Closed();
				}
				base.OnDisappearing();
			}
			catch (Exception e) { }
		}
		/// <summary>
		/// The BindingContext client is activated, and the page's own client is restarted only if
		/// it is fully disconnected.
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
		private void ChatListView_ChildAdded(object sender, ElementEventArgs e)
		{
			DisplayAlert("error", "sfdadsfs d", "ok");
		}

		/// <summary>
		/// Clearing the selection keeps no row highlighted; the follow-up ItemSelected event just
		/// sets null again.
		/// </summary>
		private void ChatListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			ChatListView.SelectedItem = null;
		}

		void ChatListView_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			ChatListView.SelectedItem = null;
		}
		/// <summary>
		/// Chat is not awaited, so EndRefresh runs as soon as loading starts, not when it finishes.
		/// </summary>
		private void ChatListView_Refreshing(object sender, EventArgs e)
		{
			Chat();
			if (ChatListView.IsRefreshing)
			{
				ChatListView.EndRefresh();
			}
		}
		private async void Button_Clicked(object sender, EventArgs e)
		{
			await RecordAudio();
		}

		/// <summary>
		/// Storage and then microphone permission must both be granted, or the tap does nothing.
		/// Any exception, including a failed send, surfaces as a toast.
		/// </summary>
		private async Task RecordAudio()
		{
			try
			{
				var resultpermmisions = await Utilities.PermissionsCheck(Permission.Storage, "You will need this permission to save files on your Device");

				if (resultpermmisions == PermissionStatus.Granted)
				{
					var resultpermmisionsrecord = await Utilities.PermissionsCheck(Permission.Microphone, "Microphone Persmission \n you will need that Microphone Persmission");

					if (resultpermmisionsrecord == PermissionStatus.Granted)
					{
						if (!recorder.IsRecording && audioRecordTask == null)
						{
							// StartRecording returns a task that completes when the recording
							// stops. That task is stored, so a second tap sees a recording in
							// progress.
							audioRecordTask = await recorder.StartRecording();

							recording.Source = "stop";
							// This await ends either when the stop branch runs on a second tap,
							// which has already cleared audioRecordTask, or when the recorder
							// stops on its own.
							await audioRecordTask;
							// Still set when the recording ended by itself (silence or the timeout):
							// it is sent as a second tap sends it.
							if (audioRecordTask != null)
								await RecordAudio();
						}
						else
						{
							if (recorder.IsRecording || audioRecordTask.IsCompleted)
							{
								// Cleared before stopping so the first call, still awaiting the
								// recording, finds null and does not send the same clip again.
								audioRecordTask = null;
							  	await recorder.StopRecording();
								recording.Source = "record";
                                // The recorded file is loaded into the audio player and read fully
                                // into bytes. Those bytes are what SendAttach receives, named
                                // "Voice.wav" with type Voice.
                                CrossSimpleAudioPlayer.Current.Load(recorder.GetAudioFileStream());
								var content = new MultipartFormDataContent();
								var file = Utilities.ReadToEnd(recorder.GetAudioFileStream());
								content.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
								loadNotifiy.IsVisible = true;
								loadNotifiy.IsRunning = true;
								viewmodel = this.BindingContext as SignalRClient;
								// With no SignalRClient in BindingContext, nothing is sent.
								if (viewmodel != null)
								{
									await viewmodel.SendAttach(file, viewmodel.CurrChatID, "Voice.wav", MsgType.Voice, SentToID);
									viewmodel.Page = this;
									loadNotifiy.IsVisible = false;
									loadNotifiy.IsRunning = false;
								}
								MessagingCenter.Send(this, "scrollview");
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				UiCustom.Toast.LongMessage(ex.Message);
			}
		}

		private void EnterButton_Clicked_1(object sender, EventArgs e)
		{
			SignalRClient viewmodel = this.BindingContext as SignalRClient;
			if (viewmodel != null)
			{
				ChatListView.ScrollTo(viewmodel.Chatlist.LastOrDefault(), ScrollToPosition.MakeVisible, true);
			}
		}



		/// <summary>
		/// Sends typing status 1 while the entry has text and 2 once it is empty; Msg_Unfocused
		/// always sends 2.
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
				{
					SignalRClient.Typing(SignalRClient.chatid, 1);
				}
			}
			else
			{
				if (Msg.Text.Equals(""))
				{
					SignalRClient.Typing(SignalRClient.chatid, 2);
				}
				else
				{
					SignalRClient.Typing(SignalRClient.chatid, 1);
				}
			}
		}

		private void Msg_Unfocused(object sender, FocusEventArgs e)
		{
			SignalRClient.Typing(SignalRClient.chatid, 2);
		}

		private void EnterButton_Clicked_2(object sender, EventArgs e)
		{
			SignalRClient.Connection_Closed();
		}

		 
		/// <summary>
		/// Selecting index -1 at the end re-raises this event; the check here ignores it. The reset
		/// also lets the same option fire again next time.
		/// </summary>
		private async void attachPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (attachPicker.SelectedIndex != -1)
			{
				selectedAttach = attachPicker.Items[attachPicker.SelectedIndex];
				int x = attachPicker.SelectedIndex;
				key = AttachList[selectedAttach];
				if (key == 0)
				{
					try
					{
						// On iOS "Attach File" picks an image through Utilities.SelectImage as
						// base64 and sends the decoded bytes named "file". Other platforms use the
						// file picker and send its bytes under the picked file name.
						if (Device.OS == TargetPlatform.iOS)
						{
							var res = await Utilities.SelectImage();
							if (res != null)
							{
								byte[] file = Convert.FromBase64String(res);
								Stream image_source = Utilities.ConvertByteToStream(file);
								var content = new MultipartFormDataContent();
								content.Add(new StreamContent(image_source), "\"file\"", "file ios");
								loadNotifiy.IsVisible = true;
								loadNotifiy.IsRunning = true;
								viewmodel = this.BindingContext as SignalRClient;
								if (viewmodel != null)
								{
									await viewmodel.SendAttach(file, viewmodel.CurrChatID, "file", MsgType.Attachment, SentToID);
									viewmodel.Page = this;
									loadNotifiy.IsVisible = false;
									loadNotifiy.IsRunning = false;
								}
								MessagingCenter.Send(this, "scrollview");
							}
						}
						else
						{
							try
							{
								FileData fileData = await CrossFilePicker.Current.PickFile();
								// A cancelled pick returns null; the picker is reset before the
								// early return because the reset at the end is skipped.
								if (fileData == null) { attachPicker.SelectedIndex = -1; return; }

								if (!string.IsNullOrEmpty(fileData.FileName))
								{
									foreach (byte line in fileData.DataArray)
									{
										line.ToString();
									}
								}
								Stream image_source = new System.IO.MemoryStream(fileData.DataArray);
								var content = new MultipartFormDataContent();
								// The bytes passed to SendAttach come from reading this
								// MemoryStream over fileData.DataArray from its start.
								var file = Utilities.ReadToEnd(image_source);
								content.Add(new StreamContent(image_source), "\"file\"", fileData.FileName);
								loadNotifiy.IsVisible = true;
								loadNotifiy.IsRunning = true;
								viewmodel = this.BindingContext as SignalRClient;
								if (viewmodel != null)
								{
									await viewmodel.SendAttach(file, viewmodel.CurrChatID, fileData.FileName, MsgType.Attachment, SentToID);
									viewmodel.Page = this;
									loadNotifiy.IsVisible = false;
									loadNotifiy.IsRunning = false;
								}
								MessagingCenter.Send(this, "scrollview");
							}
							catch (InvalidOperationException ioexception)
							{
								ioexception.ToString();
							}
						}
					}
					catch (Exception ex)
					{
						// The error is shown on the Detail page of the RootPage, taken from
						// App.CustomePage or, when that is null, the main page.
						await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ex.Message, "OK");
					}
				}
				else if (key == 1)
				{
					// "Send Image" passes the base64 string itself to SendImage. The decode below
					// only means a malformed string throws FormatException into the catch before
					// anything is sent.
					var res = await Utilities.SelectImage();
					if (res == null)
					{
						attachPicker.SelectedIndex = -1;
						return;
					}
					try
					{
						byte[] file = Convert.FromBase64String(res);
						var image_source = Utilities.ConvertByteToStream(file);
						viewmodel = this.BindingContext as SignalRClient;
						if (viewmodel != null)
						{
							await viewmodel.SendImage(res);
							viewmodel.Page = this;
						}

						MessagingCenter.Send(this, "scrollview");
					}
					catch (Exception ex)
					{
						Toast.LongMessage(ex.Message);
					}
				}
				else if (key == 2)
				{
					//Attach in Task type
					try
					{
						TeamMemberDS sh = new TeamMemberDS();
						// ChatTask is flagged before the recipient's tasks are fetched. A
						// non-empty list opens ChatTasks with that list and the recipient id, and
						// an empty one shows "No Tasks".
						ToAndByUserTasksVM.ChatTask = true;
						var listOftask = await sh.GetTaskOfTeamMemebr(SentToID);
						if (listOftask.Count > 0)
						{
							await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.Navigation.PushAsync(new ChatTasks(listOftask, SentToID));
							MessagingCenter.Send(this, "scrollview");
						}
						else
						await ((RootPage)(App.CustomePage ?? Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", "No Tasks", "OK");
					}
					catch (Exception ex)
					{
						Toast.LongMessage(ex.Message);
					}
				}
				else if (key == 3)
				{
					//Take picture by camera
					try
					{
						// Same flow as "Send Image", but the base64 image comes from the camera
						// through Utilities.TakeImage.
						var res = await Utilities.TakeImage();
						if (res == null) { attachPicker.SelectedIndex = -1; return; }
						byte[] file = Convert.FromBase64String(res);
						var image_source = Utilities.ConvertByteToStream(file);
						viewmodel = this.BindingContext as SignalRClient;
						if (viewmodel != null)
						{
							await viewmodel.SendImage(res);
							viewmodel.Page = this;
						}

						MessagingCenter.Send(this, "scrollview");
					}
					catch (Exception ex)
					{
						Toast.LongMessage(ex.Message);
					}
				}
				attachPicker.SelectedIndex = -1;
			}
		}
	}
}

/*
 * This page's code collects a new task's details and feeds them into the task view model. It fills
 * the pickers from lookup dictionaries, sets up a voice recorder, and turns each user choice into
 * a view model value. Priority and repeat period go to the page's bound NewTaskViewModel instance.
 * Dates, task type and voice attachments go to static members of NewTaskViewModel, so they are
 * shared rather than tied to this page. The date pickers chain their minimums. Tapping the record
 * image toggles between starting and stopping a recording, and stopping plays it back and stores
 * its bytes as an attachment.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.Model;
using ObreRel.Helper;
using Plugin.AudioRecorder;
using ObreRel.Helpers;
using Plugin.Multilingual;

namespace ObreRel.View.NewTask
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTaskDetails : ContentPage
    {
        /// <summary>
        /// Maps the localized priority names to their numeric priority. The picker shows these
        /// keys, so a selection's text is looked up here to get the number back. Two resource
        /// strings with equal text would throw in the constructor as duplicate keys.
        /// </summary>
        private Dictionary<string, int> Prioritylist;
        /// <summary>
        /// Maps each period's enum name to its TaskRepeatedPeriod value, used the same way by the
        /// period picker.
        /// </summary>
        private Dictionary<string, TaskRepeatedPeriod> Periodiclist;
        /// <summary>
        /// Maps each task type name to its GroupTaskType value for the task type picker.
        /// </summary>
        private Dictionary<string, GroupTaskType> TaskType;
        private string selectedPeriod;
        private string selectedPriority;
        private int key;
        private TaskRepeatedPeriod periodkey;
        AudioRecorderService recorder;
        public static TimeSpan FromTime;
        public static TimeSpan ToTime;
        public static MRestService WScaller;
        /// <summary>
        /// Task returned by StartRecording that completes only when the recording ends; RecordAudio
        /// awaits it to know when recording has finished.
        /// </summary>
        private Task audioRecordTask;

        public NewTaskDetails()
        {
            InitializeComponent();
            Prioritylist = new Dictionary<string, int>
            {
                    { AppResources.Normal, 0 },
                    { AppResources.Important, 1 },
                    {AppResources.Critical ,2 },

            };
            // The client is static, so each new page replaces the one every other user of
            // NewTaskDetails.WScaller sees.
            WScaller = new MRestService();
            Periodiclist = new Dictionary<string, TaskRepeatedPeriod>
            {
                    { TaskRepeatedPeriod.Daliy.ToString(), TaskRepeatedPeriod.Daliy },
                    { TaskRepeatedPeriod.Weekly.ToString(), TaskRepeatedPeriod.Weekly },
                    {TaskRepeatedPeriod.Monthly.ToString() ,TaskRepeatedPeriod.Monthly },
                     {TaskRepeatedPeriod.Yearly.ToString() ,TaskRepeatedPeriod.Yearly }
            };
            TaskType = new Dictionary<string, GroupTaskType>
            {
                    { GroupTaskType.Task.ToString(), GroupTaskType.Task },
                    { GroupTaskType.Event.ToString(), GroupTaskType.Event },
                    {GroupTaskType.Party.ToString() ,GroupTaskType.Party }
                     
            };
            // All three pickers show day first, then month, then the four-digit year.
            datefrom.Format = "dd/MM/yyyy";
            dateTo.Format = "dd/MM/yyyy";
            pDate.Format = "dd/MM/yyyy";
            // The pickers are filled from the dictionary keys, so the text a picker shows is
            // exactly the key its SelectedIndexChanged handler looks up.
            foreach (string i in Periodiclist.Keys)
            {
                PeriodicPicker.Items.Add(i);
            }
            foreach (string i in Prioritylist.Keys)
            {
                PriorityPicker.Items.Add(i);
            }
            foreach (string i in TaskType.Keys)
            {
                tasktypepik.Items.Add(i);
            }

            recorder = new AudioRecorderService
            {
                StopRecordingOnSilence = true,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
            };
            // This instance replaces the one built just above, so only these settings apply: a
            // recording ends after 15 seconds in total, with a 2-second silence timeout.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };
            // Tapping the record image runs the same handler as the hidden record button, so the
            // image is the visible way to start and stop recording.
            var tappedRecording = new TapGestureRecognizer();
            tappedRecording.Tapped += Button_Clicked;
            recording.GestureRecognizers.Add(tappedRecording);
            var locales = CrossMultilingual.Current.CurrentCultureInfo;
            var language = locales.TwoLetterISOLanguageName;
            // For Arabic, controls are moved to the end side and given a 10-unit right margin so
            // the form reads right to left; other languages keep the XAML layout.
            if(locales.TwoLetterISOLanguageName.Equals("ar"))
            {
                titlelb.HorizontalOptions = LayoutOptions.EndAndExpand;
                arCompanyNameEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                DescLb.HorizontalOptions = LayoutOptions.End;
                TaskDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
                recordLayout.HorizontalOptions = LayoutOptions.End;
               recording.HorizontalOptions = LayoutOptions.End;
                datefrom.HorizontalOptions = LayoutOptions.End;
                timeFrom.HorizontalOptions = LayoutOptions.End;
                fromlb.HorizontalOptions = LayoutOptions.End;
                tolb.HorizontalOptions = LayoutOptions.End;
                PrioLo.HorizontalOptions = LayoutOptions.End;
                timeTo.HorizontalOptions = LayoutOptions.End;
                PrioLb.HorizontalOptions = LayoutOptions.End;
                PriorityPicker.HorizontalOptions = LayoutOptions.End;
               PeriodLayout.HorizontalOptions = LayoutOptions.End;
                fromLay.HorizontalOptions = LayoutOptions.End;
                toLay.HorizontalOptions = LayoutOptions.End;
                timeFrom.HorizontalOptions = LayoutOptions.End;
                fromlb.HorizontalOptions = LayoutOptions.End;
                arCompanyNameEntry.HorizontalTextAlignment = TextAlignment.End;
                titlelb.Margin = new Thickness(0, 0, 10, 0);
                arCompanyNameEntry.Margin = new Thickness(0, 0, 10, 0);
                DescLb.Margin = new Thickness(0, 0, 10, 0);
                TaskDescription.Margin = new Thickness(0, 0, 10, 0);
                recordLayout.Margin = new Thickness(0, 0, 10, 0);
                recording.Margin = new Thickness(0, 0, 10, 0);
                datefrom.Margin = new Thickness(0, 0, 10, 0);
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);
                tolb.Margin = new Thickness(0, 0, 10, 0);
                PrioLo.Margin = new Thickness(0, 0, 10, 0);
                timeTo.Margin = new Thickness(0, 0, 10, 0);
                PrioLb.Margin = new Thickness(0, 0, 10, 0);
                PriorityPicker.Margin = new Thickness(0, 0, 10, 0);
                PeriodLayout.Margin = new Thickness(0, 0, 10, 0);
                fromLay.Margin = new Thickness(0, 0, 10, 0);
                toLay.Margin = new Thickness(0, 0, 10, 0);
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);

            }
            // Prefills from a copied task. Setting SelectedItem raises SelectedIndexChanged, which
            // writes the priority to the view model. Setting the switch raises Toggled, which
            // shows the period row.
            if (ViewModel.ToAndByUserTasksVM.IsCopy == true)
            {
                arCompanyNameEntry.Text = ViewModel.ToAndByUserTasksVM.titles;
                PriorityPicker.SelectedItem = ViewModel.ToAndByUserTasksVM.PRIORITY;
                Switch.IsToggled = ViewModel.ToAndByUserTasksVM.IsRepeated;
            }

        }
        void Recording_Tapped(object sender, EventArgs e)
        {
            if (recording.Source.Equals("record"))
            {
                recording.Source = "stop";
            }
            else
            {
                recording.Source = "record";
            }


        }


        /// <summary>
        /// Turns the chosen priority text back into its number through Prioritylist and sets it on
        /// the bound view model. For example, the Important entry gives key 1, so Priority becomes
        /// (Priority)1. If the binding context is not a NewTaskViewModel, nothing is stored.
        /// </summary>
        void PriorityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedPriority = PriorityPicker.Items[PriorityPicker.SelectedIndex];
            int selectedIndex = PriorityPicker.SelectedIndex;
            key = Prioritylist[selectedPriority];
            if (PriorityPicker.SelectedIndex != -1)
            {
                var viewModel = BindingContext as NewTaskViewModel;
                if (viewModel != null)
                {
                    viewModel.Priority = (Priority)key;
                }

            }
            else
            {
                
                DisplayAlert("Task Manager", "Please Select your Priority", "OK");
            }
        }

        /// <summary>
        /// Shows the period picker and the repeat end date only while the repeat switch is on.
        /// Hiding them leaves any period already chosen in the view model.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (Switch.IsToggled == true)
            {

                PeriodLayout.IsVisible = true;

            }

            else
            {
                PeriodLayout.IsVisible = false;

            }
        }
       
        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Stored on a static member of NewTaskViewModel, not on the bound instance.
            NewTaskViewModel.From = e.NewDate;

            // Stops the end date from being picked before the start date.
            dateTo.MinimumDate = datefrom.Date;
        }

        private void DatePicker_DateSelected_1(object sender, DateChangedEventArgs e)
        {
            NewTaskViewModel.To = e.NewDate;

            // Stops the repeat end date from being picked before the task's end date.
            pDate.MinimumDate = dateTo.Date;
        }

        private void DatePicker_DateSelected_2(object sender, DateChangedEventArgs e)
        {

            // Records when repetition ends, again on a static member.
            NewTaskViewModel.EndRepeat = e.NewDate;
        }

        /// <summary>
        /// Event handlers must return void; RecordAudio reports its own errors in an alert.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            await RecordAudio();
        }

        /// <summary>
        /// Each call either starts or stops recording, depending on recorder.IsRecording and on
        /// whether a recording that ended by itself is still unstored. Any
        /// exception, including a failed permission check, is shown as an alert.
        /// </summary>
        private async Task RecordAudio()
        {
            try
            {



                // Any status other than Granted leaves the page unchanged.
                var status = await Helper.Utilities.PermissionsCheck(Plugin.Permissions.Abstractions.Permission.Microphone, "Microphone Persmission \n you will need that Microphone Persmission");
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                   

                    if (!recorder.IsRecording && audioRecordTask == null)
                    {
                        RecordButton.IsEnabled = false;
                        PlayButton.IsEnabled = false;
                        // This await only waits for recording to begin; the task it yields is
                        // awaited below to wait for the end.
                        audioRecordTask = await recorder.StartRecording();
                        lableRecord.Text = "Recording";
                        RecordButton.IsEnabled = true;
                        recording.Source = "stop";

                        // Completes when the recorder stops after the timeout or silence, or when
                        // a second tap stops it. That second tap runs its own RecordAudio call,
                        // while this one stays suspended here until then; a recording that ended
                        // by itself is stored as that call stores it.
                        await audioRecordTask;

                        RecordButton.Text = "Record";

                        PlayButton.IsEnabled = true;
                        if (audioRecordTask != null)
                            await RecordAudio();
                    }
                    else if (recorder.IsRecording == true || audioRecordTask.IsCompleted)
                    {

                        RecordButton.IsEnabled = false;
                        audioRecordTask = null;

                        // Once stopped, the recorder's audio file stream holds the finished
                        // recording used below.
                        await recorder.StopRecording();


                        recording.Source = "record";

                        lableRecord.Text = "Recording Stoped";
                        RecordButton.IsEnabled = true;
                        // Plays the recording back right away, so the user hears what is being
                        // attached.
                        var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
                        player.Load(recorder.GetAudioFileStream());
                        player.Play();

                        MultipartFormDataContent fileContentaudio = new MultipartFormDataContent();
                        var filedata = Helper.Utilities.ReadToEnd(recorder.GetAudioFileStream());
                        fileContentaudio.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
                        // Appends to a static list shared through NewTaskViewModel. The id is one
                        // past the current count, so with two attachments present the new one gets
                        // id 3. Every stop adds another entry named Voice.wav.
                        ObreRel.ViewModel.NewTaskViewModel.TaskAttachment.Add(new Attatchments
                        {
                            filePath = "Voice.wav",
                            Filetype = "Voice",
                            TaskAttchmentId = NewTaskViewModel.TaskAttachment.Count + 1,
                            Id = 0,
                            stream = filedata
                        }
                                  );
                    }
                }
            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Works like the priority handler: the chosen text is mapped to its TaskRepeatedPeriod and
        /// stored on the bound view model.
        /// </summary>
        private void PeriodicPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedPeriod = PeriodicPicker.Items[PeriodicPicker.SelectedIndex];
            int selectedIndex = PeriodicPicker.SelectedIndex;
             periodkey = Periodiclist[selectedPeriod];
            if (PeriodicPicker.SelectedIndex != -1)
            {
                var viewModel = BindingContext as NewTaskViewModel;
                if (viewModel != null)
                {
                    viewModel.TaskRepeatedPeriod =  periodkey;
                }
            }
            else
            {
                var viewModel = BindingContext as NewTaskViewModel;
                if (viewModel != null)
                {
                    // With no selection, the period falls back to the enum's zero value.
                    viewModel.TaskRepeatedPeriod = (TaskRepeatedPeriod)0;
                }
                
            }
        }

        private void ToPicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NewTaskViewModel.TimeTo = timeTo.Time;
        }


        /// <summary>
        /// Plays the last recording again and adds it as one more attachment; unlike the stop path,
        /// this entry's Filetype is not set.
        /// </summary>
        private void PlayButton_Clicked(object sender, EventArgs e)
        {
            var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
            player.Load(recorder.GetAudioFileStream());
            player.Play();

            MultipartFormDataContent fileContentaudio = new MultipartFormDataContent();
            fileContentaudio.Add(new StreamContent(recorder.GetAudioFileStream()), "\"file\"", "Voice.wav");
            var filedata = ReadToEnd(recorder.GetAudioFileStream());
            ObreRel.ViewModel.NewTaskViewModel.TaskAttachment.Add(new Attatchments
            {
                filePath = "Voice.wav",
                TaskAttchmentId = NewTaskViewModel.TaskAttachment.Count + 1,
                Id = 0,
                stream = filedata
            }
                      );
        }

        /// <summary>
        /// Maps the chosen type name to its GroupTaskType and stores it on the static taskType of
        /// NewTaskViewModel.
        /// </summary>
        private void tasktypepik_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedPeriod = tasktypepik.Items[tasktypepik.SelectedIndex];
            int selectedIndex = tasktypepik.SelectedIndex;
            var periodkey = TaskType[selectedPeriod];
            if (tasktypepik.SelectedIndex != -1)
            {
                NewTaskViewModel.taskType = periodkey;
            }
            else
            {
                var viewModel = BindingContext as NewTaskViewModel;
                if (viewModel != null)
                {
                    viewModel.TaskRepeatedPeriod = (TaskRepeatedPeriod)0;
                }

            }
        }

        /// <summary>
        /// Reads a whole stream into a byte array sized exactly to its content. Reading starts at
        /// 4096 bytes and doubles the buffer as needed. For a 5000-byte stream: reads fill 4096
        /// bytes, a probe finds byte 4097, the buffer grows to 8192, and the remaining 903 bytes
        /// arrive. The total is then 5000, and the result is trimmed to 5000 bytes. An empty stream
        /// gives an empty array.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            // Seekable streams are read from the start. Others are read from their current
            // position and not restored.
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

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // A full buffer may or may not mean the stream is done, so one byte is read to
                    // decide. That byte is consumed, so it must be kept in the next slot.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Copies the data out when the buffer has spare room, so the caller never gets
                // trailing zero bytes.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Runs even if a read throws, so the caller's stream position is restored.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

    }
}

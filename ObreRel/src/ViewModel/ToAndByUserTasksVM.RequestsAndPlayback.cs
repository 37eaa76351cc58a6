/*
 * Handles approving and returning unapproved tasks, and toggles playback of a recorded sound. Both
 * task commands take an UnApprovedTasks item and set IsLoading. When the device is connected, they
 * call the server through a new TeamMemberDS, and they remove the item from UnApprovedTasksList
 * and the sql store only when fullresult.Success is true. When it is offline, they record the
 * change with sql.ApprovedTasksOffline and remove the item from the list. A task command that
 * fails shows its error in an alert, while playback errors are ignored.
 */
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.SimpleAudioPlayer.Abstractions;
using Plugin.SimpleAudioPlayer;
using ObreRel.ViewModel;
using ObreRel.Model;
using System.Threading.Tasks;
using Plugin.Connectivity;
using ObreRel.DataSource;
using ObreRel.Helper;

namespace ObreRel.ViewModel
{
    public partial class ToAndByUserTasksVM : INotifyPropertyChanged
    {
        /// <summary>
        /// obj must be an UnApprovedTasks. Approval needs a Yes answer and then uses comm.Id.
        /// </summary>
        public async void ApprovedCommand(Object obj)
        {
            try
            {
          TeamMemberDS ds = new TeamMemberDS();

            // IsLoading stays true while the Yes/No dialog is open. A No answer skips straight to
            // the reset below.
            IsLoading = true;

          // The dialog is shown on the Detail of the custom page when one is set, otherwise on the
          // main page. Either one must be a RootPage, or the cast throws and the catch below
          // shows the error on that page itself.
          var sure = await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", $"are you sure to Approve Task ?", "Yes", "No");
            if (sure)
            {
                var comm = (UnApprovedTasks)obj;

                if (CrossConnectivity.Current.IsConnected)
                {
                    await ds.ApprovedTasks(comm.Id);
                    // When the call fails, the item stays in the list and the server's Arabic and
                    // English messages are shown together.
                    if (ds.fullresult.Success)
                    {
                        UnApprovedTasksList.Remove(comm);
                        sql.ClearUnApprovedTasks(comm);
                    }
                    else
                        await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "ok");
                }
                else
                {
                    // The third argument is true here and false in ReturnedCommand. It is the only
                    // difference between the two offline records.
                    sql.ApprovedTasksOffline(comm.Id, true, true);
                    UnApprovedTasksList.Remove(comm);
                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", $"Your Task  is Approved offline \n تم تغيير حالتك", "OK");
                }               
            }

            // This is not reached when an exception is thrown; the catch resets IsLoading then.
            IsLoading = false;
            ds = null;
        }
            catch (Exception ex)
            {
                IsLoading = false;
                // This shows the error on the page itself, not on its Detail, so it still appears
                // when the RootPage cast is what failed.
                await (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage).DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Toggles playback on the shared player, with RecordIcon holding the state: "play.png"
        /// means idle. When playing ends, the handler runs again and finds "stop.png", so it sets
        /// the icon back to "play.png" and the label to "Stopped". Any exception, such as a null
        /// RecordIcon, is swallowed and the state is left as it was.
        /// </summary>
        public async void Player_PlaybackEnded(object sender, EventArgs e)
        {
            try
            {
                // When SoundDescriptions is null, the stream already in streamToReadFrom is loaded
                // again.
                if (SoundDescriptions != null)
                    streamToReadFrom = Utilities.ConvertByteToStream(SoundDescriptions);
            ISimpleAudioPlayer player = CrossSimpleAudioPlayer.Current;
            // The handler is removed before it subscribes again, so the shared player instance
            // holds one subscription however often this runs.
            player.PlaybackEnded -= Player_PlaybackEnded;
            player.PlaybackEnded += Player_PlaybackEnded;
            player.Load(streamToReadFrom);

            if (RecordIcon.Equals("play.png"))
            {
                RecordIcon = "stop.png";
                PlayLable = "Playing...";
                player.Play();
            }
            else
            {
                RecordIcon = "play.png";
                PlayLable = "Stopped";
                player.Stop();
            }
        }
            catch (Exception ex)
            {
                }
        }
        /// <summary>
        /// Returns a task with the current Reason. When the device is connected and the call
        /// succeeds, it removes the item, shows the server message and closes the top popup.
        /// </summary>
        public async void ReturnedCommand(Object obj)
        {

            try
            {
                IsLoading = true;

                TeamMemberDS ds = new TeamMemberDS();
                var comm = (UnApprovedTasks)obj;

                if (CrossConnectivity.Current.IsConnected)
                {
                    // A TaskId or UserId without a value is sent as 0.
                    await ds.RejectedTasks(comm.TaskId.HasValue ? comm.TaskId.Value : 0, Reason, comm.UserId.HasValue ? comm.UserId.Value : 0);

                    if (ds.fullresult.Success)
                    {
                        UnApprovedTasksList.Remove(comm);
                        sql.ClearUnApprovedTasks(comm);
                        await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "ok");

                        // The pop is not awaited and happens only after a successful rejection.
                        Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();

                    }
                    else
                        await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", ds.fullresult.ArabicMessage + "\n" + ds.fullresult.EnglishMessage, "ok");
                }
                else
                {
                    // When offline, the item is recorded with false as the third flag and leaves
                    // the list without any server call.
                    sql.ApprovedTasksOffline(comm.Id, true, false);
                    UnApprovedTasksList.Remove(comm);
                    await ((RootPage)(App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage)).Detail.DisplayAlert("Task Manager", $"Your Task  is Approved offline \n تم تغيير حالتك", "OK");

                }
                ds = null;
                IsLoading = false;
            }
            catch (Exception ex)
            {
                IsLoading = false;
                await (App.CustomePage ?? Xamarin.Forms.Application.Current.MainPage).DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }
    }
}

/*
 * Shows one task's details on a Xamarin.Forms page. The constructor fills the task-type picker,
 * switches the layout to right-aligned when the UI language is Arabic, and then starts Detail.
 * Detail works only when the device is online and the page's BindingContext is a
 * ToAndByUserTasksVM. It awaits that view model's load, binds the date and time pickers to it,
 * selects the task type, and hides the recording area when there are no sound descriptions. A
 * spinner runs during the load, and any exception is shown in an alert.
 */
using Plugin.Connectivity;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Multilingual;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObreRel;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.SideMenu.MyTeamMembersTrace
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Details : ContentPage
    {
        Dictionary<string, int> Prioritylist;
        string PriorityKey, selectedPriority;
        int key, index;
        /// <summary>
        /// Maps each GroupTaskType name to its enum value. Its keys become the text of the
        /// task-type picker items.
        /// </summary>
        Dictionary<string, GroupTaskType> TaskType;

        public Details()
        {
            InitializeComponent();
            // Detects the language from the current culture of the multilingual plugin. The
            // two-letter ISO code, such as "ar", decides the layout below.
            var checkLang = CrossMultilingual.Current.CurrentCultureInfo;
            var lang = checkLang.TwoLetterISOLanguageName;

            TaskType = new Dictionary<string, GroupTaskType> {
                { GroupTaskType.Task.ToString(), GroupTaskType.Task},
                { GroupTaskType.Event.ToString(), GroupTaskType.Event},
                { GroupTaskType.Party.ToString(), GroupTaskType.Party}
            };
            // Adds the enum names Task, Event and Party as the items of the task-type picker.
            foreach (string item in TaskType.Keys)
            {

                this.tasktypepik.Items.Add(item);
            }
            // For Arabic, the labels and inputs are pushed to the end side of their containers,
            // and the title entry's text is aligned to the end.
            if (lang.Equals("ar"))
            {
                this.titlelb.HorizontalOptions = LayoutOptions.EndAndExpand;
                this.arCompanyNameEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.DescLb.HorizontalOptions = LayoutOptions.End;
                this.TaskDescription.HorizontalOptions = LayoutOptions.FillAndExpand;
                this.recordLayout.HorizontalOptions = LayoutOptions.End;
                this.recording.HorizontalOptions = LayoutOptions.End;
                this.datefrom.HorizontalOptions = LayoutOptions.End;
                this.timeFrom.HorizontalOptions = LayoutOptions.End;
                this.fromlb.HorizontalOptions = LayoutOptions.End;
                this.tolb.HorizontalOptions = LayoutOptions.End;
                this.PrioLo.HorizontalOptions = LayoutOptions.End;
                this.timeTo.HorizontalOptions = LayoutOptions.End;
                this.PrioLb.HorizontalOptions = LayoutOptions.End;
                this.Priority.HorizontalOptions = LayoutOptions.End;
                this.fromLay.HorizontalOptions = LayoutOptions.End;
                this.toLay.HorizontalOptions = LayoutOptions.End;
                this.timeFrom.HorizontalOptions = LayoutOptions.End;
                this.fromlb.HorizontalOptions = LayoutOptions.End;
                this.arCompanyNameEntry.HorizontalTextAlignment = TextAlignment.End;
                // Thickness takes left, top, right, bottom, so each of these margins is a 10-unit
                // gap on the right edge only.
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
                Priority.Margin = new Thickness(0, 0, 10, 0);
                fromLay.Margin = new Thickness(0, 0, 10, 0);
                toLay.Margin = new Thickness(0, 0, 10, 0);
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);


            }
            // Starts loading as soon as the page is built. Because Detail is async void, the
            // constructor does not wait for it.
            Detail();

        }
        /// <summary>
        /// Being async void, this method catches its own exceptions and reports them in an alert,
        /// since no caller can observe them.
        /// </summary>
        public async void Detail()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    loadNotifiy.IsRunning = true;
                    loadNotifiy.IsVisible = true;
                    ToAndByUserTasksVM itemVM = this.BindingContext as ToAndByUserTasksVM;
                    if (itemVM != null)
                    {
                        // The load must finish before the bindings below are set, so the pickers
                        // show the loaded values.
                        await itemVM.LoadTaskDetailsMyTeam();

                        // These binding paths resolve against the BindingContext, which is the
                        // view model just loaded.
                        this.datefrom.SetBinding(DatePicker.DateProperty, "From");
                        this.timeFrom.SetBinding(TimePicker.TimeProperty, "FromTime");
                        this.dateTo.SetBinding(DatePicker.DateProperty, "To");
                        this.timeTo.SetBinding(TimePicker.TimeProperty, "ToTime");
                        // Uses the static taskType, not the instance. It subtracts one to get a
                        // zero-based picker index, so a numeric value of 1 selects the first item
                        // added.
                        this.tasktypepik.SelectedIndex = ((int)ToAndByUserTasksVM.taskType) - 1;
                        // A null SoundDescriptions means the task has no recording, so the
                        // recording layout is hidden.
                        if (itemVM.SoundDescriptions == null)
                        {
                            this.recordLayout.IsVisible = false;
                        }
                        this.loadNotifiy.IsRunning = false;
                        this.loadNotifiy.IsVisible = false;
                        itemVM = null;
                    }
                }
                else
                {
                    // With no connection, the page skips loading entirely and shows only this
                    // alert.
                    await DisplayAlert("Task Manager", "No Internet connection", "OK");
                    this.loadNotifiy.IsRunning = false;
                    this.loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception ex)
            {

                // The spinner is stopped before the alert, so it does not keep running behind the
                // error message.
                this.loadNotifiy.IsRunning = false;
                this.loadNotifiy.IsVisible = false;
                await DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }


    }
}

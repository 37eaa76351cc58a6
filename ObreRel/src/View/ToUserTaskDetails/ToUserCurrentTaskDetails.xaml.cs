/*
 * Code-behind for a task-details page that fills its priority and task-type pickers and then loads
 * the task through the ToAndByUserTasksVM in BindingContext. The constructor builds the two lookup
 * dictionaries, fills the pickers from their keys, right-aligns controls for Arabic, sets the date
 * format and finally starts Details. Details awaits one of two view-model loads, then binds the
 * date, time and rating controls and selects the task type. The picker and slider handlers write
 * the user's choices back into the same view model, and do nothing when BindingContext is not that
 * type.
 */
using AsNum.XFControls;
using Com.OneSignal;
using Laavor;
using Plugin.FilePicker;
using Plugin.Multilingual;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.ViewModel;

namespace ObreRel.View.ToUserTaskDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToUserCurrentTaskDetails : ContentPage
    {
        /// <summary>
        /// Maps each localized priority label to its numeric value, 0 to 2; its keys are the
        /// picker's items, so a selected label can be turned back into its number.
        /// </summary>
        private Dictionary<string, int> Prioritylist;
        private string PriorityKey = "";
        private string selectedPriority = "";
        /// <summary>
        /// Holds the number of the most recently chosen priority.
        /// </summary>
        private int key = 0;
        private int index = 0;
        /// <summary>
        /// Maps each task-type name, as produced by ToString on GroupTaskType, back to its enum
        /// value.
        /// </summary>
        private Dictionary<string, GroupTaskType> TaskType;
        
       
        public ToUserCurrentTaskDetails()
        {
            InitializeComponent();
            Prioritylist = new Dictionary<string, int>{
           {AppResources.Normal,0},
           {AppResources.Important,1},
           {AppResources.Critical ,2}
        };
            foreach (string i in Prioritylist.Keys)
            {
                PriorityPicker.Items.Add(i);
            }
            TaskType = new Dictionary<string, GroupTaskType>
            {
                {GroupTaskType.Task.ToString(),GroupTaskType.Task },
                {GroupTaskType.Event.ToString(),GroupTaskType.Event },
                {GroupTaskType.Party.ToString(),GroupTaskType.Party }
            };
            foreach (string name in TaskType.Keys)
            {
                tasktypepik.Items.Add(name);
            }
            var userLanguage = CrossMultilingual.Current.CurrentCultureInfo;
            var culture = userLanguage.TwoLetterISOLanguageName;
            // For Arabic only, controls are pushed to the end side and given a right margin of 10
            // so the page reads right to left.
            if (userLanguage.TwoLetterISOLanguageName.Equals("ar"))
            {
               titlelb.HorizontalOptions= LayoutOptions.EndAndExpand;
                arCompanyNameEntry.HorizontalOptions= LayoutOptions.FillAndExpand;
                DescLb.HorizontalOptions= LayoutOptions.End;
                TaskDescription.HorizontalOptions= LayoutOptions.FillAndExpand;
                recordLayout.HorizontalOptions= LayoutOptions.End;
                recording.HorizontalOptions= LayoutOptions.End;
                datefrom.HorizontalOptions = LayoutOptions.End;
                timeFrom.HorizontalOptions = LayoutOptions.End;
                fromlb.HorizontalOptions = LayoutOptions.End;
                tolb.HorizontalOptions = LayoutOptions.End;
                PrioLo.HorizontalOptions = LayoutOptions.End;
                timeTo.HorizontalOptions = LayoutOptions.End;
                PrioLb.HorizontalOptions = LayoutOptions.End;
                PriorityPicker.HorizontalOptions = LayoutOptions.End;
                Priority.HorizontalOptions = LayoutOptions.End;
                save.HorizontalOptions = LayoutOptions.Start;
                fromLay.HorizontalOptions = LayoutOptions.End;
                toLay.HorizontalOptions = LayoutOptions.End;
                timeFrom.HorizontalOptions = LayoutOptions.End;
                fromlb.HorizontalOptions = LayoutOptions.End;
                arCompanyNameEntry.HorizontalTextAlignment = TextAlignment.End;
                titlelb.Margin = new Thickness(0, 0, 10, 0);
                arCompanyNameEntry.Margin = new Thickness(0, 0, 10, 0);
                DescLb.Margin = new Thickness(0, 0, 10, 0);
                TaskDescription.Margin = new Thickness(0, 0, 10, 0);
                recordLayout.Margin= new Thickness(0, 0, 10, 0);
                recording.Margin = new Thickness(0, 0, 10, 0);
                datefrom.Margin = new Thickness(0, 0, 10, 0);
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);
                tolb.Margin = new Thickness(0, 0, 10, 0);
                PrioLo.Margin = new Thickness(0, 0, 10, 0);
                timeTo.Margin = new Thickness(0, 0, 10, 0);
                PrioLb.Margin = new Thickness(0, 0, 10, 0);
                PriorityPicker.Margin = new Thickness(0, 0, 10, 0);
                Priority.Margin = new Thickness(0,0,10,0);
                fromLay.Margin = new Thickness(0, 0, 10, 0);
                toLay.Margin =new Thickness(0, 0, 10, 0);
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);
            }
            // Dates show as two-digit day, two-digit month, then four-digit year, separated by
            // slashes.
            datefrom.Format = "dd/MM/yyyy";
            dateTo.Format = "dd/MM/yyyy";
            // Details is async void, so the constructor returns before loading finishes and any
            // error is reported by Details itself.
            Details();
        }

        private void PriorityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedPriority = PriorityPicker.Items[PriorityPicker.SelectedIndex];
            // The selected label is looked up to get its number; choosing the Important label
            // gives 1, which is cast to Priority and stored on the view model.
            key = Prioritylist[selectedPriority];
            if (PriorityPicker.SelectedIndex != -1)
            {
                ToAndByUserTasksVM vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    vm.Priority = (ObreRel.Model.Priority)key;
                }
            }
            else
                DisplayAlert("Task Manager","Please Select your Priority","OK");
        }

        /// <summary>
        /// Stores the slider position, narrowed from double to float, in the view model's Ameter.
        /// </summary>
        private void slider_ValueChanged_1(object sender, ValueChangedEventArgs e)
        {
            ToAndByUserTasksVM vm = BindingContext as ToAndByUserTasksVM;
            if (vm != null)
            {
                vm.Ameter = (float)((Slider)sender).Value;
            }
        }
       

        /// <summary>
        /// Loading is only attempted when BindingContext is a ToAndByUserTasksVM; otherwise no data
        /// is loaded and the busy indicator is not turned off.
        /// </summary>
        public async void Details()
        {
            try
            {
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                var vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    // A static flag on the view model decides whether request details or to-user
                    // details are loaded.
                    if(ToAndByUserTasksVM.RequestDetails){
                        await vm.LoadTaskDetailsRequest();
                    }
                    else{
                        await vm.LoadTaskDetailsToUser();
                    }
                    
                    // Bindings are set after the load has finished, so the pickers pick up the
                    // values just loaded.
                    datefrom.SetBinding(DatePicker.DateProperty, "From");
                    timeFrom.SetBinding(TimePicker.TimeProperty, "FromTime");
                    dateTo.SetBinding(DatePicker.DateProperty, "To");
                    timeTo.SetBinding(TimePicker.TimeProperty, "ToTime");
                    // The picker index is one less than the enum's numeric value, so a taskType
                    // whose value is 1 selects the first entry.
                    tasktypepik.SelectedIndex = (int)ToAndByUserTasksVM.taskType - 1;
                    stars.SetBinding(RatingImage.InitialValueProperty, "Rate");
                    // The recording section is hidden when the task has no sound description.
                    if (vm.SoundDescriptions == null)
                    {
                        recordLayout.IsVisible = false;
                    }
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }
            }
            catch (Exception er)
            {
                // Any failure while loading also stops the indicator and shows the exception's
                // message in an alert.
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                await DisplayAlert("Task Manager", er.Message, "OK");
            }
        }
    }
}

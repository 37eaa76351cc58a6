/*
 * Shows one team member's task on a Xamarin.Forms page and writes the user's edits back into the
 * ToAndByUserTasksVM found in the page's BindingContext. The constructor fills the priority and
 * task-type pickers from lookup dictionaries and mirrors the layout for Arabic. It then starts the
 * asynchronous load in Details, which binds the date, time and rating controls once the load
 * finishes. The event handlers turn each control's value (slider, star rating, picker label) into
 * a view model value. The task type goes into a static field of ToAndByUserTasksVM, so it is
 * shared rather than held per view model instance.
 */
using System;
using System.Collections.Generic;
using Laavor;
using Plugin.Multilingual;
using ObreRel.Helpers;
using ObreRel.Model;
using ObreRel.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObreRel.View.ContactsPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TeamMemberTaskDetails : ContentPage
    {
        /// <summary>
        /// Maps each localized priority label to the integer value of its Priority member. The
        /// picker lists these keys, and the handler looks the chosen label up here to get the
        /// number back.
        /// </summary>
        Dictionary<string, int> Prioritylist;
        string selectedPriority;
        /// <summary>
        /// Maps each GroupTaskType name, as produced by ToString, to its member, so picker text can
        /// be turned back into the enum without parsing.
        /// </summary>
        Dictionary<string, GroupTaskType> TaskType;
        int key;
        public TeamMemberTaskDetails()
        {
            InitializeComponent();
            Prioritylist = new Dictionary<string, int>()
            {

                {AppResources.Normal , (int)Model.Priority.Normal },
                {AppResources.Important , (int)Model.Priority.Important },
                {AppResources.Critical , (int)Model.Priority.Critical }

            };
            foreach (string t in Prioritylist.Keys)
            {
                PriorityPicker.Items.Add(t);
            }
            // Only the two-letter code is compared, so every Arabic regional culture gets the
            // right-to-left layout.
            var c = CrossMultilingual.Current.CurrentCultureInfo;
            var x = c.TwoLetterISOLanguageName;
            if (c.TwoLetterISOLanguageName.Equals("ar"))
            {
                // For Arabic, controls are pushed to the end edge with end-aligned text and a
                // 10-unit right margin, so labels and inputs line up from the right.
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
                Priority.HorizontalOptions = LayoutOptions.End;
                repeatlayout.HorizontalOptions = LayoutOptions.End;
                save.HorizontalOptions = LayoutOptions.Start;

                fromLay.HorizontalOptions = LayoutOptions.End;
                toLay.HorizontalOptions = LayoutOptions.End;

                timeFrom.HorizontalOptions = LayoutOptions.End;
                fromlb.HorizontalOptions = LayoutOptions.End;


                arCompanyNameEntry.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
                TaskDescription.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;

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
                Priority.Margin = new Thickness(0, 0, 10, 0);
                repeatlayout.Margin = new Thickness(0, 0, 10, 0);

                fromLay.Margin = new Thickness(0, 0, 10, 0);
                toLay.Margin = new Thickness(0, 0, 10, 0);



                timeFrom.Margin = new Thickness(0, 0, 10, 0); ;
                fromlb.Margin = new Thickness(0, 0, 10, 0);

            }
            datefrom.Format = "dd/MM/yyyy";
            dateTo.Format = "dd/MM/yyyy";
            TaskType = new Dictionary<string, GroupTaskType>()
            {
                {GroupTaskType.Task.ToString() , GroupTaskType.Task},
                {GroupTaskType.Event.ToString() , GroupTaskType.Event},
                { GroupTaskType.Party.ToString() , GroupTaskType.Party}
            };

            foreach (string t in TaskType.Keys)
            {
                tasktypepik.Items.Add(t);
            }
            // Details is async void and is not awaited, so the constructor returns while the load
            // is still running; Details handles its own exceptions.
            Details();
        }

        private void slider_ValueChanged_1(object sender, ValueChangedEventArgs e)
        {
            // The as cast leaves vm null when the BindingContext is not a ToAndByUserTasksVM, and
            // the slider change is then ignored.
            var vm = BindingContext as ToAndByUserTasksVM;
            if (vm != null)
            {
                vm.Ameter = (float)((Slider)sender).Value;
            }
        }
        private void PriorityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The picker items are the Prioritylist keys, so the chosen label indexes straight
            // back into the dictionary for its numeric value.
            selectedPriority = PriorityPicker.Items[PriorityPicker.SelectedIndex];
            int selectedItemIndex = PriorityPicker.SelectedIndex;
            key = Prioritylist[selectedPriority];

            if (PriorityPicker.SelectedIndex != -1)
            {
                var vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    // The stored int is cast back to the enum; for example, picking the Important
                    // label assigns Priority.Important.
                    vm.Priority = (Priority)key;
                }
            }
            else
            {
                DisplayAlert("Task Manager", "Please Select your Priority", "OK");
            }
        }
        private void stars_OnSelect(object sender, EventArgs e)
        {
            var vm = BindingContext as ToAndByUserTasksVM;
            if (vm != null)
            {
                vm.Rate = (float)stars.Value;
            }
        }
        public async void Details()
        {
            try
            {
                // The activity indicator is shown while the view model loads the task.
                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;
                var vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    await vm.LoadTaskDetailsTeamMember();
                    // The bindings are attached only after LoadTaskDetailsTeamMember completes, so
                    // the pickers take the loaded From, To and time values when the binding is
                    // set.
                    datefrom.SetBinding(DatePicker.DateProperty, "From");
                    // The repeat text and the task type come from static members of
                    // ToAndByUserTasksVM, not from the vm instance.
                    repeat.Text = ToAndByUserTasksVM.isrepeted;
                    timeFrom.SetBinding(TimePicker.TimeProperty, "FromTime");
                    dateTo.SetBinding(DatePicker.DateProperty, "To");

                    // The enum's number minus one becomes the picker index; a stored value of 2
                    // selects index 1, the second item. Setting SelectedIndex also raises
                    // tasktypepik_SelectedIndexChanged, which writes that type back to the static
                    // field.
                    tasktypepik.SelectedIndex = Convert.ToInt32(ToAndByUserTasksVM.taskType) - 1;

                    stars.SetBinding(RatingImage.InitialValueProperty, "Rate");
                    stars.SetBinding(RatingImage.IsVisibleProperty, "RateView");


                    timeTo.SetBinding(TimePicker.TimeProperty, "ToTime");
                    // The recording row is hidden when the view model has no SoundDescriptions.
                    if (vm.SoundDescriptions == null)
                    {
                        recordLayout.IsVisible = false;
                    }
              
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }


            }
            catch (Exception ex)
            {
                // On failure the indicator is stopped and the exception message is shown in an
                // alert.
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                await DisplayAlert("Task Manager", ex.Message, "OK");
            }
        }

        private void tasktypepik_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedTaskType = tasktypepik.Items[tasktypepik.SelectedIndex];
            int selectedItemIndex = tasktypepik.SelectedIndex;
            // The displayed name is mapped back to its GroupTaskType through the TaskType
            // dictionary.
            GroupTaskType key = TaskType[selectedTaskType];
            if (tasktypepik.SelectedIndex != -1)
            {
                // The value is written to the static field, so every ToAndByUserTasksVM reads the
                // same task type.
                ToAndByUserTasksVM.taskType = key;
            }
            else
            {
                var vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                {
                    // In the other branch, the view model's repeat period is reset to the
                    // TaskRepeatedPeriod value zero.
                    vm.TaskRepeatedPeriod = (TaskRepeatedPeriod)0;
                }
            }
        }
    }
}

/*
 * Code-behind for a page that shows a task's details for editing. The constructor fills the type,
 * repeat-period and priority pickers from lookup dictionaries, mirrors the layout for Arabic, and
 * then calls Details. Details waits for the ToAndByUserTasksVM binding context to load, binds the
 * date, time and repeat controls, and preselects the type picker from the static taskType. Each
 * picker handler maps the chosen display string back through the same dictionary to a value on the
 * view model, so the dictionaries must be filled before any selection event fires.
 */
namespace ObreRel.View.OwnerTaskDetails
{
    using ObreRel.Model;
    using System.Collections.Generic;
    using System;
    using System.Threading.Tasks;
    using Plugin.Multilingual;
    using System.Globalization;
    using ObreRel.ViewModel;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Plugin.SimpleAudioPlayer;
    using Plugin.AudioRecorder;
    using Plugin.Media;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentTaskDetails : ContentPage
    {
        /// <summary>
        /// Maps localized priority labels to the numbers 0, 1 and 2, which are later cast to
        /// Priority.
        /// </summary>
        private Dictionary<string, int> Prioritylist;
        /// <summary>
        /// Maps each TaskRepeatedPeriod name, as produced by ToString, back to its enum value, so
        /// picker text can be turned back into the enum.
        /// </summary>
        private Dictionary<string, TaskRepeatedPeriod> Periodiclist;
        private string selectedPeriod;
        private string selectedPriority;
        private int key;
        private TaskRepeatedPeriod periodkey;
        /// <summary>
        /// Maps each GroupTaskType name to its value, in the same way as Periodiclist.
        /// </summary>
        private Dictionary<string, GroupTaskType> TaskType;

        public CurrentTaskDetails()
        {
            InitializeComponent();
            Prioritylist = new Dictionary<string, int> { { AppResources.Normal, 0 }, { AppResources.Important, 1 }, { AppResources.Critical, 2 } };
            Periodiclist = new Dictionary<string, TaskRepeatedPeriod>
            {
                { TaskRepeatedPeriod.Daliy.ToString(), TaskRepeatedPeriod.Daliy },
                { TaskRepeatedPeriod.Weekly.ToString(), TaskRepeatedPeriod.Weekly },
                { TaskRepeatedPeriod.Monthly.ToString(), TaskRepeatedPeriod.Monthly },
                { TaskRepeatedPeriod.Yearly.ToString(), TaskRepeatedPeriod.Yearly }

            };
            TaskType = new Dictionary<string, GroupTaskType>
            {
                { GroupTaskType.Task.ToString(), GroupTaskType.Task },
                { GroupTaskType.Event.ToString(), GroupTaskType.Event },
                {GroupTaskType.Party.ToString(),GroupTaskType.Party }

            };
            // The picker items are the dictionary keys, so the selection handlers can look the
            // chosen string up directly.
            foreach (string typeName in TaskType.Keys)
            {
                tasktypepik.Items.Add(typeName);

            }
            foreach (string s in Periodiclist.Keys)
            {
                PeriodicPicker.Items.Add(s);
            }

            foreach (string s in Prioritylist.Keys)
            {
                PriorityPicker.Items.Add(s);
            }
            CultureInfo ci = CrossMultilingual.Current.CurrentCultureInfo;
            string a = ci.TwoLetterISOLanguageName;
            // For Arabic, a right-to-left language, labels and inputs are pushed to the end side
            // and given a 10-unit right margin. Thickness takes left, top, right, bottom, so only
            // the right edge is set. The save button goes to the start side instead.
            if (ci.TwoLetterISOLanguageName.Equals("ar"))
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
                Priority.HorizontalOptions = LayoutOptions.End;
                repeatlayout.HorizontalOptions = LayoutOptions.End;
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
                timeFrom.Margin = new Thickness(0, 0, 10, 0);
                fromlb.Margin = new Thickness(0, 0, 10, 0);
            }
            // Dates are shown day first, so 5 March 2024 displays as 05/03/2024.
            datefrom.Format = "dd/MM/yyyy";
            dateTo.Format = "dd/MM/yyyy";
            endRepat.Format = "dd/MM/yyyy";
            // Details is async void, so the constructor returns before loading finishes. Errors
            // are handled only by Details' own catch block.
            Details();

        }
        private void tasktypepik_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the selected item's text back into a GroupTaskType through the TaskType
            // dictionary.
            string selectedItem = tasktypepik.Items[tasktypepik.SelectedIndex];
            int selectedindex = tasktypepik.SelectedIndex;
            GroupTaskType selectedType = TaskType[selectedItem];
            if (tasktypepik.SelectedIndex != -1)
            {
                // taskType is static on ToAndByUserTasksVM, so the chosen type is shared rather
                // than stored on this page's view model instance.
                ToAndByUserTasksVM.taskType = selectedType;
            }
            else
            {
                if (BindingContext is ToAndByUserTasksVM vm)
                {
                    vm.TaskRepeatedPeriod = TaskRepeatedPeriod.Daliy;
                }
            }

        }
        /// <summary>
        /// Does work only if BindingContext is already a ToAndByUserTasksVM. Any exception from
        /// loading or binding is shown to the user as an alert.
        /// </summary>
        public async void Details()
        {
            try
            {

                loadNotifiy.IsRunning = true;
                loadNotifiy.IsVisible = true;

                if (BindingContext is ToAndByUserTasksVM vm)
                {
                    // The bindings below are set only after loading completes, so the pickers and
                    // switch pick up the loaded From, FromTime, To, ToTime and Repeated values.
                    await vm.LoadTaskDetailsByUser();
                    datefrom.SetBinding(DatePicker.DateProperty, "From");
                    timeFrom.SetBinding(TimePicker.TimeProperty, "FromTime");
                    dateTo.SetBinding(DatePicker.DateProperty, "To");
                    Switch.SetBinding(Switch.IsToggledProperty, "Repeated");
                    timeTo.SetBinding(TimePicker.TimeProperty, "ToTime");

                    /*
                     *this to display correct picker type according to task or party or event
                     */
                    tasktypepik.SelectedIndex = ((int)ToAndByUserTasksVM.taskType) - 1;

                    // The recording section is hidden when the task has no sound description.
                    if (vm.SoundDescriptions == null)
                        recordLayout.IsVisible = false;
                    loadNotifiy.IsRunning = false;
                    loadNotifiy.IsVisible = false;
                }

            }
            catch (Exception ex)
            {
                // Hides the spinner on failure so it does not keep spinning behind the alert.
                loadNotifiy.IsRunning = false;
                loadNotifiy.IsVisible = false;
                await DisplayAlert("Task Manager", ex.Message, "OK");

            }

        }
        private void PriorityPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            selectedPriority = PriorityPicker.Items[PriorityPicker.SelectedIndex];
            int selectedIndex = PriorityPicker.SelectedIndex;
            // Keeps the numeric priority in the key field. For example, choosing the Important
            // label gives 1, and the view model then receives (Priority)1.
            key = Prioritylist[selectedPriority];
            if (PriorityPicker.SelectedIndex != -1)
            {
                // If the binding context is not a ToAndByUserTasksVM, the choice is kept only in
                // the page's fields.
                ToAndByUserTasksVM vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                    vm.Priority = (Priority)key;
            }
            else
            {
                DisplayAlert("Task Manager", "Please Select your Priority", "OK");
            }

        }

        /// <summary>
        /// Because Switch is bound to Repeated, loading a repeated task also toggles it on and
        /// shows the period section.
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

        private void PeriodicPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the picked enum name back into a TaskRepeatedPeriod. For example, "Weekly"
            // gives TaskRepeatedPeriod.Weekly, which is then written to the view model.
            selectedPeriod = PeriodicPicker.Items[PeriodicPicker.SelectedIndex];
            int selectedIndex = PeriodicPicker.SelectedIndex;
            periodkey = Periodiclist[selectedPeriod];
            if (PeriodicPicker.SelectedIndex != -1)
            {
                ToAndByUserTasksVM vm = BindingContext as ToAndByUserTasksVM;
                if (vm != null)
                    vm.TaskRepeatedPeriod = periodkey;
            }

        }
    }
}

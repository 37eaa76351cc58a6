using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ObreRel.Model
{
    /// <summary>
    /// One group of the grouped inbox list; Heading is the group's title.
    /// </summary>
    public class GroupingTasks : ObservableCollection<TaskOfCurUser>
    {
        public string Heading { get; set; }

        public GroupingTasks(List<TaskOfCurUser> tasks) : base(tasks)
        {
        }
    }
}

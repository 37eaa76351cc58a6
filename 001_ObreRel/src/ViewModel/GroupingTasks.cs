/*
 * One group of the inbox list: the tasks of one state under a heading (New, Rated, Finished,
 * Ended, or the search result).
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObreRel.Model;

namespace ObreRel.ViewModel
{
    public class GroupingTasks : ObservableCollection<TaskOfCurUser>
    {
        public string Heading { get; set; }

        public GroupingTasks(IEnumerable<TaskOfCurUser> items) : base(items)
        {
        }
    }
}

using System;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObreRel.Model
{
    /// <summary>
    /// A task assigned to the current user (the inbox), keyed by the server's Id. The same server
    /// row also fills TaskOfTeamMember. IsSelected raises PropertyChanged, as a shown to-do check
    /// is flipped in code.
    /// </summary>
    public class TaskOfCurUser : INotifyPropertyChanged
    {
        private bool? isSelected;

        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public int? Owner { get; set; }
        public string OwnerName { get; set; }
        public string Title { get; set; }
        public string Decription { get; set; }
        public DateTime? From { get; set; }
        public DateTime? To { get; set; }
        public DateTime? Finishdate { get; set; }
        public float? Ameter { get; set; }
        public float? Rate { get; set; }
        public bool? IsRated { get; set; }
        public GroupTaskType? GroupTaskType { get; set; }
        public int? State { get; set; }
        public TaskRepeatedPeriod? TaskRepeatedPeriod { get; set; }
        public int? Priority { get; set; }
        public byte[] SoundDescriptionsbytes { get; set; }
        /// <summary>
        /// Remaining days as text; "Ended" once the task is over.
        /// </summary>
        public string RDays { get; set; }
        public bool? IsDeleted { get; set; }
        public bool IsOffline { get; set; }
        public SeenState? SeenState { get; set; }
        public string Seen { get; set; }
        public string SeenColor { get; set; }
        public string ColorHex { get; set; }
        /// <summary>
        /// The inbox row is shown while this is true; a new row starts visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsGroup { get; set; }
        public bool? IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Carries one team member's task both as a sqlite-net table row and as a bound list item. Most
 * members are plain auto-properties. IsSelected and ImgSelected keep private backing fields and
 * notify bound views through OnPropertyChanged, which copies PropertyChanged to a local before
 * invoking it.
 */
using System;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObreRel.Model
{
    /// <summary>
    /// A task of one of the current user's team members, keyed by the server's Id. IsSelected and
    /// ImgSelected raise PropertyChanged, as a shown to-do check is flipped in code.
    /// </summary>
    public class TaskOfTeamMember : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for IsSelected; it is null until something sets it, so a new row is
        /// neither checked nor unchecked.
        /// </summary>
        private bool? isSelected;
        private string imgSelected;

        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public DateTime? Assigneddate { get; set; }
        public float? Ameter { get; set; }
        public float? Rate { get; set; }
        public bool? IsRated { get; set; }
        public string ColorRate { get; set; }
        public GroupTaskType? GroupTaskType { get; set; }
        /// <summary>
        /// To-do state: 2 checked (done), 4 unchecked.
        /// </summary>
        public int? State { get; set; }
        public string RDays { get; set; }
        public bool IsOffline { get; set; }
        public SeenState? SeenState { get; set; }
        public string Seen { get; set; }
        public string SeenColor { get; set; }
        public string ColorHex { get; set; }
        /// <summary>
        /// The setter raises IsSelected on every assignment, even when the value does not change.
        /// </summary>
        public bool? IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        public string ImgSelected
        {
            get { return imgSelected; }
            set
            {
                imgSelected = value;
                this.OnPropertyChanged("ImgSelected");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObreRel.Model
{
    /// <summary>
    /// A member of the current user's team as the server lists it. Selected and IsPin are local:
    /// they are set on the choosing pages, so Selected and ImgSelected raise PropertyChanged.
    /// </summary>
    public class TeamMember : INotifyPropertyChanged
    {
        private bool selected;
        private string imgSelected;

        public int AccId { get; set; }
        public string ArName { get; set; }
        public string EnglishName { get; set; }
        /// <summary>
        /// Picture as a URL or as base64 text.
        /// </summary>
        public string Pic { get; set; }
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                this.OnPropertyChanged("Selected");
            }
        }
        public bool IsPin { get; set; }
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
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One assignee's row of a task (or one to-do of it) with its progress.
    /// </summary>
    public class TeamTasksList
    {
        public int? Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public string UserName { get; set; }
        public State? State { get; set; }
        public string StateIcon { get; set; }
        public float? Ameter { get; set; }
        public float? Rate { get; set; }
        public DateTime? Finishdate { get; set; }
    }
}

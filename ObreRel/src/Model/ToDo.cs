using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObreRel.Model
{
    /// <summary>
    /// A to-do of a team member's task, keyed by the server's Id. State is 2 for a checked (done)
    /// item and 4 for an unchecked one. IsSelected raises PropertyChanged, as the check is set in
    /// code on a shown row.
    /// </summary>
    public class ToDoTeamMembers : INotifyPropertyChanged
    {
        private bool? isSelected;

        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public int? State { get; set; }
        public bool? IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        public bool IsEnabled { get; set; }
        public bool IsEnable { get; set; }
        public bool IsOffline { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A to-do added offline to a team member's task; deleted once it is sent.
    /// </summary>
    public class ToDoMemberOff
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// A to-do of a task assigned to the current user, keyed by the server's Id. State is 2 for a
    /// checked (done) item and 4 for an unchecked one. IsSelected raises PropertyChanged: a refused
    /// change puts the shown check back.
    /// </summary>
    public class ToDoInbox : INotifyPropertyChanged
    {
        private bool? isSelected;

        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public int? UserId { get; set; }
        public string Title { get; set; }
        public int? State { get; set; }
        public bool? IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        public bool IsEnabled { get; set; }
        public bool IsEnable { get; set; }
        public bool IsOffline { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A to-do of a task the current user sent, keyed by the server's Id. IsOffline marks an edit
    /// made offline, together with IsDelete a removal made offline. The shown row switches between
    /// a label (IsLable) and an entry (IsEdit) while it is edited, so those members raise
    /// PropertyChanged.
    /// </summary>
    public class ToDoSent : INotifyPropertyChanged
    {
        private string title;
        private bool isLable;
        private bool isEdit;
        private bool isEnable;
        private string imageSource;

        [PrimaryKey]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                this.OnPropertyChanged("Title");
            }
        }
        public bool IsLable
        {
            get { return isLable; }
            set
            {
                isLable = value;
                this.OnPropertyChanged("IsLable");
            }
        }
        public bool IsEdit
        {
            get { return isEdit; }
            set
            {
                isEdit = value;
                this.OnPropertyChanged("IsEdit");
            }
        }
        public bool IsEnable
        {
            get { return isEnable; }
            set
            {
                isEnable = value;
                this.OnPropertyChanged("IsEnable");
            }
        }
        public string ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                this.OnPropertyChanged("ImageSource");
            }
        }
        public bool IsOffline { get; set; }
        public bool IsDelete { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A to-do added offline to a sent task; deleted once it is sent.
    /// </summary>
    public class ToDoSentOff
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int? TaskId { get; set; }
        public string Title { get; set; }
        public bool IsOffline { get; set; }
    }

    /// <summary>
    /// Table created and cleared with the others; nothing reads or writes its rows.
    /// </summary>
    public class ToDoMyTeam
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }

    /// <summary>
    /// A to-do as the server lists it for a task, or one typed for a new task. ImgSelected (the
    /// check image) raises PropertyChanged, as it is flipped on a shown row.
    /// </summary>
    public class ToDoItem : INotifyPropertyChanged
    {
        private string imgSelected;

        public int ToDoListId { get; set; }
        public string Title { get; set; }
        public string ToDoTextAR { get; set; }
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
}

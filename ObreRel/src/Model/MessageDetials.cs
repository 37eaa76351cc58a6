using System;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObreRel.Model
{
    /// <summary>
    /// One chat message as the server sends it (private, group or task chat) and as it is kept in
    /// the local MessageDetials table. ChatMsgId is the server's id and is only unique within one
    /// chat, so rows are keyed by a local id; messages written while offline have IsOffline set
    /// until they are sent. Seen, SeenColor and RecordIcon raise PropertyChanged, as they change on
    /// a message already shown.
    /// </summary>
    public class MessageDetials : INotifyPropertyChanged
    {
        private string seen;
        private string seenColor;
        private string recordIcon;

        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public int ChatMsgId { get; set; }
        public int ChatId { get; set; }
        public int ChatFrom { get; set; }
        public int ChatTo { get; set; }
        public string FromName { get; set; }
        public ChatType ChatType { get; set; }
        public int? TaskId { get; set; }
        public MsgType MsgType { get; set; }
        /// <summary>
        /// Text of a task message or the file name of an attachment; the loaders turn the file name
        /// into a local path or a full URL.
        /// </summary>
        public string Value { get; set; }
        public string Message { get; set; }
        public string ImgFile { get; set; }
        public byte[] Stream { get; set; }
        public DateTime MsgDate { get; set; }
        /// <summary>
        /// Null is shown like Sent: one grey tick.
        /// </summary>
        public MSGState? MSGState { get; set; }
        public string Seen
        {
            get { return seen; }
            set
            {
                seen = value;
                this.OnPropertyChanged("Seen");
            }
        }
        public string SeenColor
        {
            get { return seenColor; }
            set
            {
                seenColor = value;
                this.OnPropertyChanged("SeenColor");
            }
        }
        public bool? IsDeletedAPI { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsText { get; set; }
        public bool IsTask { get; set; }
        public bool IsImage { get; set; }
        public bool IsFile { get; set; }
        public bool IsVoice { get; set; }
        public string RecordIcon
        {
            get { return recordIcon; }
            set
            {
                recordIcon = value;
                this.OnPropertyChanged("RecordIcon");
            }
        }
        public bool IsOffline { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

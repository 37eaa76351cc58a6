namespace ObreRel.Model
{
    /// <summary>
    /// Kind of conversation a message belongs to; stored as an int column of MessageDetials and
    /// GroupListDetails and sent as ChatType in chat requests.
    /// </summary>
    public enum ChatType
    {
        PRV = 1,
        Group = 2,
        TaskPRV = 3
    }

    /// <summary>
    /// What a chat message carries. Text and Task keep their Value as sent; the other kinds name
    /// a file under Uploads/Attachments.
    /// </summary>
    public enum MsgType
    {
        Text = 1,
        Image = 2,
        Voice = 3,
        Attachment = 4,
        Task = 5
    }

    /// <summary>
    /// Delivery state of a chat message, in the order a message passes through them: one grey
    /// tick, two grey ticks, two blue ticks.
    /// </summary>
    public enum MSGState
    {
        Sent = 1,
        Recivied = 2,
        Seen = 3
    }

    /// <summary>
    /// How far a task row has got on its way to the assignee, in the order the ticks are shown.
    /// </summary>
    public enum SeenState
    {
        Localwaiting = 1,
        SentToNetworkOwner = 2,
        AddToListSeenReciver = 3,
        OpenDetailsSeenReciver = 4
    }

    /// <summary>
    /// Received is lower than Seen, so ordering by NotificationState lists unread rows first.
    /// </summary>
    public enum NotificationState
    {
        Received = 1,
        Seen = 2
    }

    /// <summary>
    /// The list whose last sync time an UpdateDataDate row keeps.
    /// </summary>
    public enum MethodType
    {
        Inbox = 1
    }

    /// <summary>
    /// To-do rows hold 2 for a checked (done) item and 4 for an unchecked one.
    /// </summary>
    public enum State
    {
        running = 1,
        Done = 2,
        Pending = 4
    }

    /// <summary>
    /// Values match the priority pickers (Normal 0, Important 1, Critical 2) and the 0..2 slider.
    /// </summary>
    public enum Priority
    {
        Normal = 0,
        Important = 1,
        Critical = 2
    }

    /// <summary>
    /// Starts at 1: the pages use the zero value for "no period selected".
    /// </summary>
    public enum TaskRepeatedPeriod
    {
        Daliy = 1,
        Weekly = 2,
        Monthly = 3,
        Yearly = 4
    }

    /// <summary>
    /// Starts at 1: the task type pickers select index (int)type - 1, and a missing type is sent
    /// as 1.
    /// </summary>
    public enum GroupTaskType
    {
        Task = 1,
        Event = 2,
        Party = 3
    }

    public enum TaskType
    {
    }

    /// <summary>
    /// Page transition a TransitionNavigationPage plays on push and pop.
    /// </summary>
    public enum TransitionType
    {
        Off,
        Accordion,
        ZoomInFromLeft,
        ZoomInFromRight,
        ZoomInFromTop,
        SlideTransition,
        FallingDown,
        Fade,
        Flip,
        SlideFromRight
    }
}

/*
 * Wraps the chat web API for private, task and group conversations and mirrors what it returns
 * into the local SQLite store. Each public method checks connectivity, posts a JSON body through a
 * new MRestService, copies that service's fullresult into this object's fullresult, and on Success
 * deserializes the reply. Message fetches then rewrite each message for display before adding or
 * updating it in SQLite: attachment paths become server URLs or, on Android, local download paths;
 * MSGState becomes tick text and a color; server-side deletions become placeholder text. Group and
 * member fetches reconcile the local tables with the server's list, while the remaining calls only
 * return what the server sent or its status text.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObreRel.Helper;
using ObreRel.Model;
using ObreRel.Services;

using ObreRel.SQLite;
using Xamarin.Forms;

namespace ObreRel.DataSource
{
    /// <summary>
    /// Instances keep only fullresult between calls. Every method reaches the database through the
    /// SQlLiteDataSourceTon singleton each time it runs, and group is static, so all instances
    /// share that flag.
    /// </summary>
    public class ChatDS
    {
        /// <summary>
        /// Read only by AddNewMessage, where it picks the group or the private max-id lookup.
        /// Nothing in this class sets it to true; AddNewMessage resets it to false when the server
        /// reports failure.
        /// </summary>
        public static bool group;
        /// <summary>
        /// Overwritten by every call with the MRestService response of that call, so it describes
        /// only the most recent request. The delete and state methods build their return text from
        /// its ArabicMessage and EnglishMessage.
        /// </summary>
        public DataServiceResponse fullresult { get; set; }
        /// <summary>
        /// Where IPicture.DownloadImage saves attachments on Android: the phone's external storage
        /// (EXTERNAL_STORAGE) plus "/TaskManager". A stored Value is this folder + server path.
        /// </summary>
        static string DownloadFolder => System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") + "/TaskManager";
        #region Chat

        /// <summary>
        /// Fetches the private conversation with SendTo and merges it into SQLite. New messages are
        /// rewritten for display and added. Known ones (matched by ChatMsgId and ChatId) get fresh
        /// tick and deletion values but keep their stored Value. Returns a copy of the server list,
        /// null when the server reports failure, and an empty list when anything inside the try
        /// throws.
        /// </summary>
        public async Task<List<MessageDetials>> GetChatList(int SendTo)
        {
            // Every method in this class throws when the device reports no connection, before any
            // request or database work.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // The client is disposed when the block ends, including on the early returns
                    // below, so fullresult must be copied out before it goes.
                    using (MRestService restClient = new MRestService())
                    {
                        ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                        List<MessageDetials> serverMessages = null;

                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The body is serialized from an anonymous object, so its property names
                        // are the JSON keys. LastMsgID receives the current time, not a message
                        // id. ChatType is fixed to PRV and TaskId to 0 for private chats.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/GetChatMessage", MRestService.SerializeContent(new { LastMsgID = DateTime.Now, ChatType = ChatType.PRV, SendTo = SendTo, TaskId = 0 }), true);
                        // Copied before Success is tested, so a caller receiving null can still
                        // read the server's failure messages from fullresult.
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);

                            // The loop runs only when the list is non-empty and its first entry
                            // has a real ChatMsgId. A first entry of -1 leaves the whole list
                            // unprocessed and unsaved, but it is still returned below.
                            if (serverMessages.Count != 0 && serverMessages[0].ChatMsgId != -1)
                            {
                                foreach (var msg in serverMessages)
                                {

                                    // Entries with ChatMsgId -1 after the first are skipped one by
                                    // one. They are neither stored nor rewritten, yet they remain
                                    // in the returned list.
                                    if (msg.ChatMsgId != -1)
                                    {

                                        // Existence is decided by the pair of message id and chat
                                        // id, so the same ChatMsgId in another chat counts as a
                                        // new message.
                                        var oldmsg = SQ.FindMessageID(msg.ChatMsgId, msg.ChatId);
                                        if (oldmsg == null)
                                        {

                                            // Text and Task messages keep Value exactly as the
                                            // server sent it. Every other MsgType is treated as an
                                            // attachment whose Value is a path under the server's
                                            // Uploads/Attachments folder.
                                            if (msg.MsgType == MsgType.Text || msg.MsgType == MsgType.Task)
                                            {
                                                if (msg.MsgType == MsgType.Task)
                                                {
                                                    msg.Value = msg.Value;
                                                }
                                            }

                                            else
                                            {
                                                // On Android the attachment is downloaded and Value
                                                // becomes a local path. On other platforms Value
                                                // becomes a full server URL that the view loads
                                                // directly.
                                                if (Device.RuntimePlatform.Equals("Android"))
                                                {
                                                    // Plain concatenation adds no separator, so the
                                                    // server's Value is expected to begin with a slash.
                                                    // For example, "/abc/photo.png" gives API_URL +
                                                    // "Uploads/Attachments/abc/photo.png".
                                                    string url = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                                    // Takes everything from the last dot to the end.
                                                    // With the URL above, LastIndexOf finds the dot
                                                    // before "png" and filetype is ".png". A URL with no
                                                    // dot at all makes Substring throw, which this
                                                    // method turns into an empty result.
                                                    var filetype = url.Substring(url.LastIndexOf('.'), url.Length - url.LastIndexOf('.'));
                                                    // The file is saved under the name without its
                                                    // extension ("photo" for the example), with filetype
                                                    // passed separately. The call starts the download
                                                    // but does not await it here.
                                                    DependencyService.Get<IPicture>().DownloadImage(System.IO.Path.GetFileNameWithoutExtension(msg.Value), url, filetype);
                                                    // The stored Value becomes DownloadFolder +
                                                    // "/abc/photo.png", the location where DownloadImage
                                                    // saves the file. The rows added to SQLite therefore
                                                    // point at the device copy, not the server.
                                                    msg.Value = DownloadFolder + msg.Value;
                                                }
                                                else
                                                {
                                                    msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                                }
                                            }
                                            // These four checks map MSGState to tick text and
                                            // color. A null state and Sent both show one tick,
                                            // Recivied shows two ticks in the same color, and Seen
                                            // shows two ticks in its own color. Any other state
                                            // keeps whatever Seen and SeenColor were deserialized.
                                            if (msg.MSGState == null)
                                            {

                                                msg.Seen = "✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Sent)
                                            {
                                                msg.Seen = "✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Recivied)
                                            {
                                                msg.Seen = "✔✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Seen)
                                            {
                                                msg.Seen = "✔✔";
                                                msg.SeenColor = "#2196F3";
                                            }
                                            // IsDeletedAPI is compared with true, so both false
                                            // and null leave the message as sent. A deleted
                                            // message is forced to render as plain text whatever
                                            // its original type, with the type flags cleared.
                                            if (msg.IsDeletedAPI == true)
                                            {
                                                msg.IsDeleted = true;
                                                msg.IsText = true;
                                                msg.IsTask = false;
                                                msg.IsImage = false;
                                                msg.IsFile = false;

                                                // The text depends on the sender. Messages sent by
                                                // the signed-in account (ChatFrom equal to
                                                // SQlLiteMobileUser.Accid) read "is deleted";
                                                // messages from others read "was deleted". This
                                                // needs Utilities.SQlLiteMobileUser to be loaded
                                                // before any deleted message arrives.
                                                if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                                {
                                                    msg.Message = "🛇 This Message is deleted";
                                                }
                                                else
                                                {
                                                    msg.Message = "🛇 This Message was deleted";
                                                }
                                            }
                                            // Added only after all rewriting, so the stored row
                                            // already holds the local or URL Value, the tick
                                            // values and any deletion text.
                                            SQ.AddMessage(msg);
                                        }
                                        else
                                        {
                                            // Messages that already exist get the same tick and
                                            // deletion mapping as new ones, so a state change from
                                            // the server (for example Sent to Seen) replaces the
                                            // stored display values. The attachment step is
                                            // skipped here: Value keeps the path stored the first
                                            // time.
                                            if (msg.MSGState == null)
                                            {
                                                msg.Seen = "✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Sent)
                                            {

                                                msg.Seen = "✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Recivied)
                                            {
                                                msg.Seen = "✔✔";
                                                msg.SeenColor = "#959693";
                                            }
                                            if (msg.MSGState == MSGState.Seen)
                                            {
                                                msg.Seen = "✔✔";
                                                msg.SeenColor = "#2196F3";
                                            }
                                            if (msg.IsDeletedAPI == true)
                                            {
                                                msg.IsDeleted = true;
                                                msg.IsText = true;
                                                msg.IsTask = false;
                                                msg.IsImage = false;
                                                msg.IsFile = false;

                                                if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                                {
                                                    msg.Message = "🛇 This Message is deleted";
                                                }
                                                else
                                                {
                                                    msg.Message = "🛇 This Message was deleted";
                                                }
                                            }
                                            msg.ChatMsgId = msg.ChatMsgId;
                                            msg.Value = oldmsg.Value;
                                            // UpdateChat stores the refreshed state and deletion
                                            // values over the existing row. Value has already been
                                            // reset to the stored local path, so the raw server
                                            // path never replaces it.
                                            SQ.UpdateChat(msg);
                                        }


                                    }
                                }


                            }

                            // A new list with the same message objects, now rewritten for display.
                            // Skipped placeholder entries are included unchanged.
                            return new List<MessageDetials>(serverMessages);
                        }
                        else
                        {
                            // Null means the server answered but reported failure; fullresult
                            // holds the details.
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other methods, errors here are not rethrown. Any failure, such as
                    // a deserialization or database error, reaches the caller as an empty list,
                    // which cannot be told apart from an empty chat.
                    return new List<MessageDetials>();
                }
            }
            else
            {
                // The offline case is outside the try, so it reaches the caller as an exception
                // rather than an empty list.
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Fetches the private messages attached to a task and merges them into SQLite. It follows
        /// the same steps as GetChatList, but the lookup includes the task id and existing rows are
        /// written with UpdateChatMsg. Failures inside the try are rethrown rather than swallowed.
        /// </summary>
        public async Task<List<MessageDetials>> GetChatTaskList(int SendTo, int TaskID)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    List<MessageDetials> messages = new List<MessageDetials>();
                    List<MessageDetials> serverMessages = null;

                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // ChatType is TaskPRV. The task is sent in TId while TaskId stays 0, and
                        // LastMsgID again carries the current time.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/GetChatMessage", MRestService.SerializeContent(new { LastMsgID = DateTime.Now, ChatType = ChatType.TaskPRV, SendTo = SendTo, TaskId = 0, TId = TaskID }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);

                            // Processing runs only when the first entry has both a real ChatId and
                            // a real ChatMsgId. There is no per-message -1 check inside this loop,
                            // so every later entry is looked up and stored.
                            if (serverMessages.Count != 0 && serverMessages[0].ChatId != -1 && serverMessages[0].ChatMsgId != -1)
                            {
                                foreach (var msg in serverMessages)
                                {
                                    // msg.TaskId is nullable and is read with .Value, so a message
                                    // that arrives without a task id throws
                                    // InvalidOperationException. That reaches the caller through
                                    // the catch below.
                                    var oldmsg = SQ.FindTaskMessageID(msg.ChatMsgId, msg.ChatId, msg.TaskId.Value);
                                    if (oldmsg == null)
                                    {
                                        // Same attachment rule as GetChatList: only non-Text,
                                        // non-Task messages get their Value turned into a URL or
                                        // local download path.
                                        if (msg.MsgType == MsgType.Text || msg.MsgType == MsgType.Task)
                                        {
                                            if (msg.MsgType == MsgType.Task)
                                            {
                                                msg.Value = msg.Value;
                                            }
                                        }
                                        else
                                        {
                                            if (Device.RuntimePlatform.Equals("Android"))
                                            {
                                                string url = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                                var filetype = url.Substring(url.LastIndexOf('.'), url.Length - url.LastIndexOf('.'));
                                                DependencyService.Get<IPicture>().DownloadImage(System.IO.Path.GetFileNameWithoutExtension(msg.Value), url, filetype);
                                                msg.Value = DownloadFolder + msg.Value;
                                            }
                                            else
                                            {
                                                msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                            }
                                        }
                                        if (msg.MSGState == null)
                                        {

                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Sent)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Recivied)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Seen)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#2196F3";
                                        }
                                        if (msg.IsDeletedAPI == true)
                                        {
                                            msg.IsDeleted = true;
                                            msg.IsText = true;
                                            msg.IsTask = false;
                                            msg.IsImage = false;
                                            msg.IsFile = false;

                                            if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                            {
                                                msg.Message = "⊘ This Message is deleted";
                                            }
                                            else
                                            {
                                                msg.Message = "⊘ This Message was deleted";
                                            }
                                        }
                                        // New task messages go through the same AddMessage as
                                        // private ones. Finding them again later relies on the
                                        // TaskId stored with the message.
                                        SQ.AddMessage(msg);
                                    }

                                    else
                                    {
                                        // For rows already stored, ticks and deletion text are
                                        // recomputed from the server so a state change replaces
                                        // the old display values. The attachment step is not
                                        // repeated.
                                        if (msg.MSGState == null)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Sent)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Recivied)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Seen)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#2196F3";
                                        }
                                        if (msg.IsDeletedAPI == true)
                                        {
                                            msg.IsDeleted = true;
                                            msg.IsText = true;
                                            msg.IsTask = false;
                                            msg.IsImage = false;
                                            msg.IsFile = false;
                                            if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                            {
                                                msg.Message = " ⊘ This Message is deleted";
                                            }
                                            else
                                            {
                                                msg.Message = " ⊘ This Message was deleted";
                                            }
                                        }
                                        // The stored Value, the local path or URL from the first
                                        // save, is carried over so the update does not replace it
                                        // with the raw server path.
                                        msg.Value = oldmsg.Value;
                                        // Existing task messages are written with UpdateChatMsg,
                                        // not the UpdateChat used by the private and group
                                        // fetches.
                                        SQ.UpdateChatMsg(msg);
                                    }
                                }


                            }
                            // Returns a copy of the processed list. When the first entry is a
                            // placeholder, the list is returned untouched.
                            return new List<MessageDetials>(serverMessages);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The original exception type and stack are not kept: callers receive a
                        // plain Exception with the same message. The same applies to every method
                        // below that catches.
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Sends a new message and stores what the server returns for it. When off is false, the
        /// returned messages get tick values, are marked online and are added to SQLite. When off
        /// is true, they are passed to EditOfflineChat instead, so a message first saved while
        /// offline is brought in line with the server's copy.
        /// </summary>
        public async Task<ObservableCollection<MessageDetials>> AddNewMessage(bool off, int SendTo, MsgType msgType, string Msg, int chatID, string img, int? taskId, ChatType chatType)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                    List<MessageDetials> serverMessages = null;


                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The static group flag decides which max-id lookup runs: the group lookup
                        // by chatID, or the private one between the signed-in account and SendTo.
                        if (!group)
                        {
                            var maxId = SQ.GetMaxMessageID(Utilities.SQlLiteMobileUser.Accid, SendTo, ChatType.PRV);
                        }
                        else
                        {
                            var maxId = SQ.GetMaxGroupMessageID(chatID, ChatType.Group);
                        }


                        // All of the caller's arguments go into the body; their property names,
                        // such as Sendto, ChatID, img and taskId, become the JSON keys. LastMsgID
                        // again carries the current time. chatType comes from the caller rather
                        // than being fixed.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/AddNewMessage", MRestService.SerializeContent(new { LastMsgID = DateTime.Now, MsgType = msgType, Sendto = SendTo, Msg = Msg, ChatID = chatID, img = img, taskId = taskId, ChatType = chatType }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);

                            if (serverMessages.Count != 0)
                            {
                                foreach (var msg in serverMessages)
                                {
                                    // Attachment handling matches the fetch methods, so on Android
                                    // a returned image or file is downloaded again and its Value
                                    // becomes the DownloadFolder path before it is stored.
                                    if (msg.MsgType == MsgType.Text || msg.MsgType == MsgType.Task)
                                    {
                                        if (msg.MsgType == MsgType.Task)
                                        {
                                            msg.Value = msg.Value;
                                        }
                                    }
                                    else
                                    {
                                        if (Device.RuntimePlatform.Equals("Android"))
                                        {
                                            var url = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                            var filetype = url.Substring(url.LastIndexOf('.'), url.Length - url.LastIndexOf('.'));
                                            DependencyService.Get<IPicture>().DownloadImage(System.IO.Path.GetFileNameWithoutExtension(msg.Value), url, filetype);
                                            msg.Value = DownloadFolder + msg.Value;
                                        }
                                        else
                                        {
                                            msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                        }
                                    }
                                    // Tick values are computed only on the online path. The
                                    // offline path hands the message to EditOfflineChat with
                                    // whatever Seen and SeenColor the server's JSON produced.
                                    if (off == false)
                                    {
                                        if (msg.MSGState == null)
                                        {

                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Sent)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Recivied)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Seen)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#2196F3";
                                        }
                                        // Cleared before storing so the saved row is not treated
                                        // as a pending offline message.
                                        msg.IsOffline = false;
                                        // There is no existence check here: each returned message
                                        // is added as a new row.
                                        SQ.AddMessage(msg);
                                    }
                                    else
                                    {
                                        msg.ChatMsgId = msg.ChatMsgId;
                                        // On the offline path SQLite is updated through
                                        // EditOfflineChat rather than AddMessage, so no second row
                                        // is created for the message.
                                        SQ.EditOfflineChat(msg);
                                    }
                                }
                            }
                            // Returns the server's messages, already rewritten and stored, as an
                            // ObservableCollection for direct binding.
                            return new ObservableCollection<MessageDetials>(serverMessages);
                        }
                        else
                        {
                            // A failed send resets the shared group flag, so the next
                            // AddNewMessage from any instance uses the private lookup unless the
                            // flag is set again.
                            group = false;
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Uploads attachment bytes through MRestService.SendAttatch instead of a JSON post, then
        /// stores each returned message. Every message is added as a new row without existence
        /// checks, tick values or deletion handling.
        /// </summary>
        public async Task<ObservableCollection<MessageDetials>> AddAttach(byte[] bytes, int ChatID, string FileName, MsgType type, int AccTo)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                    List<MessageDetials> serverMessages = null;

                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The upload gets ChatID, FileName, the message type and the recipient
                        // AccTo. As with the JSON calls, fullresult is copied right after it
                        // finishes.
                        var result = await restClient.SendAttatch(bytes, ChatID, FileName, type, AccTo);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);

                            if (serverMessages.Count != 0)
                            {

                                foreach (var msg in serverMessages)
                                {
                                    // Unlike the other methods, Text is not excluded: any message
                                    // that is not a Task goes through the attachment path. A Text
                                    // reply would therefore have its Value turned into a URL or
                                    // download path as well.
                                    if (msg.MsgType == MsgType.Task)
                                    {
                                        msg.Value = msg.Value;
                                    }
                                    else
                                    {
                                        if (Device.RuntimePlatform.Equals("Android"))
                                        {
                                            var url = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                            var filetype = url.Substring(url.LastIndexOf('.'), url.Length - url.LastIndexOf('.'));
                                            DependencyService.Get<IPicture>().DownloadImage(System.IO.Path.GetFileNameWithoutExtension(msg.Value), url, filetype);

                                            msg.Value = DownloadFolder + msg.Value;
                                        }
                                        else
                                        {
                                            msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                        }
                                    }
                                    // Stored with the rewritten Value, so on Android the row
                                    // points at the local DownloadFolder copy of the file just
                                    // sent.
                                    SQ.AddMessage(msg);
                                }
                            }


                            // The returned collection holds the same objects that were saved, so
                            // later changes to them in the UI do not reach SQLite unless saved
                            // again.
                            return new ObservableCollection<MessageDetials>(serverMessages);
                        }
                        else
                        {

                            return null;
                        }

                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        #endregion

        #region ChatGroup
        /// <summary>
        /// Asks the server to create a group and returns the messages it sends back. Nothing here
        /// is written to SQLite. Each non-Task Value is rewritten to a server URL on every
        /// platform, with no Android download.
        /// </summary>
        public async Task<ObservableCollection<MessageDetials>> CreateChatGroup(string Icon, string Title, string Memebrs, DateTime? CreateDate)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                    List<MessageDetials> serverMessages = null;

                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // The anonymous object takes its property names from the parameter names,
                        // so Icon, Title, Memebrs and CreateDate are the JSON keys. Renaming a
                        // parameter changes what the server receives.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/CreateChatGroup", MRestService.SerializeContent(new { Icon, Title, Memebrs, CreateDate }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);
                            if (serverMessages.Count != 0)
                            {
                                foreach (var msg in serverMessages)
                                {
                                    if (msg.MsgType == MsgType.Task)
                                    {
                                        msg.Value = msg.Value;
                                    }
                                    else
                                    {
                                        // Only the server URL form is used here, even on Android,
                                        // so these Values never point at the device's
                                        // DownloadFolder.
                                        msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                    }
                                }
                            }
                            // The server list is wrapped as it comes; a placeholder entry is not
                            // filtered out.
                            return new ObservableCollection<MessageDetials>(serverMessages);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Sends the new icon and title for group id and returns the server's reply as messages.
        /// The local group table is left unchanged; GetListOfChatGroupForCurUser is the method here
        /// that brings it up to date.
        /// </summary>
        public async Task<ObservableCollection<MessageDetials>> UpdateChatGroup(string Icon, string Title, int id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // As in CreateChatGroup, the parameter names become the JSON keys, with
                        // the group id sent as ID.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/UpdateChatGroup", MRestService.SerializeContent(new { Icon, Title, ID = id }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            // Deserialized and wrapped with no Value rewriting or storage, unlike
                            // the other methods that return messages.
                            return new ObservableCollection<MessageDetials>(JsonConvert.DeserializeObject<List<MessageDetials>>(result));
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Fetches the signed-in user's groups and reconciles the local group table with them:
        /// groups the server lists are added or updated, and local groups it no longer lists are
        /// deleted. The same JSON is also returned deserialized as messages for display.
        /// </summary>
        public async Task<List<MessageDetials>> GetListOfChatGroupForCurUser()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Starts as null and is assigned only on Success, so both return statements give
                // null when the server reports failure.
                List<MessageDetials> messages = null;
                using (MRestService restClient = new MRestService())
                {
                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        // No body is sent; the server is expected to find the current user from
                        // the request itself.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/GetListOfChatGroupForCurUser", null, true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            messages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);
                            // The reply is parsed a second time into GroupListDetails. The same
                            // JSON therefore feeds both the returned message list and the rows
                            // written to SQLite.
                            var groups = JsonConvert.DeserializeObject<List<GroupListDetails>>(result);
                            if (groups.Count != 0)
                            {

                                // This loop variable named group is local and is not the static
                                // group field.
                                foreach (var group in groups)
                                {
                                    // Entries with ChatId -1 are never stored. They remain in
                                    // groups, though, and a real local group never has that id, so
                                    // they do not affect the deletion pass below.
                                    if (group.ChatId != -1)
                                    {
                                        var oldgroup = SQ.FindIDGroup(group.ChatId);
                                        if (oldgroup == null)
                                        {
                                            SQ.AddGroups(group);
                                        }
                                        else
                                        {
                                            SQ.UpdateGroups(group);
                                        }
                                    }
                                }
                                // The deletion pass runs only inside the non-empty check. An empty
                                // server list therefore leaves every local group in place instead
                                // of clearing the table. Any local group whose ChatId is absent
                                // from the server list is removed.
                                foreach (var item in SQ.GetGroups())
                                {
                                    if (!groups.Any(t => t.ChatId == item.ChatId))
                                    {
                                        SQ.DeleteGroup(item);
                                    }
                                }

                            }

                            // Returns the first parse of the reply; the stored rows came from the
                            // GroupListDetails parse.
                            return messages;
                        }
                        else
                        {
                            return messages;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }
        /// <summary>
        /// Fetches the members of group id and reconciles the local member rows for that group,
        /// adding new members, updating known ones and deleting those the server no longer lists.
        /// It returns the server's list with each member's GroupID set to id.
        /// </summary>
        public async Task<IEnumerable<UserContactGroup>> GetGroupMemeber(int id)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    using (MRestService restClient = new MRestService())
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        var name = SQ.GetSQlLiteMobileUser();
                        var cCode = SQ.GetMaxContactsID();
                        // The group id is sent as ID; the signed-in user and the max contact id
                        // read just above do not go into the request.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/GetMemebersOfChatGroup", MRestService.SerializeContent(new { ID = id }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            List<UserContactGroup> mem = JsonConvert.DeserializeObject<List<UserContactGroup>>(result);
                            if (mem.Count != 0)
                            {
                                foreach (var member in mem)
                                {
                                    // A member is matched by contact id together with the group
                                    // id, so the same contact in two groups has two separate rows.
                                    if (SQ.FindIDGroupMember(member.Contact_ID, id) == null)
                                    {
                                        // GroupID is set before both the add and the update, which
                                        // keeps the rows findable through FindIDGroupMember and
                                        // GetGroupMembers for this id.
                                        member.GroupID = id;
                                        SQ.AddGroupMember(member);
                                    }
                                    else
                                    {
                                        member.GroupID = id;
                                        SQ.UpdateGroupMembers(member);
                                    }
                                }
                                // As with groups, stale members are removed only when the server
                                // returned at least one member. An empty reply leaves existing
                                // local members untouched.
                                foreach (var item in SQ.GetGroupMembers(id))
                                {
                                    if (!mem.Any(t => t.Contact_ID == item.Contact_ID))
                                    {
                                        SQ.DeleteGroupMember(item);
                                    }
                                }
                            }

                            // The returned list holds the same member objects that were written,
                            // now carrying GroupID.
                            return mem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Asks the server to remove a member from group chatID. On Success it returns the server's
        /// Arabic and English messages joined by a newline. A reported failure returns an empty
        /// string. Local member rows are not changed here.
        /// </summary>
        public async Task<string> DeleteMember(int MemberID, int chatID)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    string r = "";

                    try
                    {
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/RemoveMemeberFromChatGroup", MRestService.SerializeContent(new { MemberID = MemberID, ChatID = chatID }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            // For example, ArabicMessage "a" and EnglishMessage "b" give "a\nb".
                            // The same format is returned by SeenStateChat, DeleteGroup and
                            // DeleteChatMessage.
                            r = fullresult.ArabicMessage + "\n" + fullresult.EnglishMessage;
                            return r;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    // Reached only when the server reports failure without throwing; the empty
                    // string is the caller's only sign of that besides fullresult.
                    return r;
                }
            }
            else
            {
                throw new Exception("no internet connection");

            }
        }

        /// <summary>
        /// Reports a new MSGState for message msgID between fromID and toID, returning the server's
        /// two-language status text or an empty string. The local message row and its tick values
        /// are not changed by this call.
        /// </summary>
        public async Task<string> SeenStateChat(int msgID, int toID, int fromID, MSGState mSGState)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    string r = "";

                    try
                    {
                        // The state is sent as given, with the parameter names as JSON keys, so a
                        // state the server rejects only shows up as an empty result and in
                        // fullresult.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/ChangeChatMessageState", MRestService.SerializeContent(new { msgID = msgID, toID = toID, fromID = fromID, mSGState = mSGState }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            r = fullresult.ArabicMessage + "\n" + fullresult.EnglishMessage;
                            return r;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return r;
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Adds the given members to group cID and returns the members the server sends back. Local
        /// member rows are not touched here; GetGroupMemeber is the method in this class that
        /// writes them.
        /// </summary>
        public async Task<ObservableCollection<UserContactGroup>> AddNewMembers(string members, int cID)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<UserContactGroup> mem = new ObservableCollection<UserContactGroup>();
                    SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;

                    try
                    {
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/AddMemeberToChatGroup", MRestService.SerializeContent(new { Members = members, ChatID = cID }), true);
                        fullresult = restClient.fullresult;
                        if (fullresult.Success)
                        {
                            // The server's list is wrapped directly with no GroupID assignment,
                            // unlike the lists from GetGroupMemeber.
                            return new ObservableCollection<UserContactGroup>(JsonConvert.DeserializeObject<List<UserContactGroup>>(result));
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Fetches a group or task-group conversation and merges it into SQLite with the same
        /// display rewriting as GetChatList. Messages are looked up with FindMsgIDGroup; known ones
        /// keep their stored Value and are written with UpdateChat.
        /// </summary>
        public async Task<List<MessageDetials>> GetChatGroupList(int chatid, ChatType chatType, int? tid)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    ObservableCollection<MessageDetials> messages = new ObservableCollection<MessageDetials>();
                    List<MessageDetials> serverMessages = null;

                    try
                    {
                        SQlLiteDataSource SQ = SQlLiteDataSource.SQlLiteDataSourceTon;
                        var maxId = SQ.GetMaxGroupMessageID(chatid, ChatType.Group);
                        // Unlike the private fetches, LastMsgID carries the caller's tid, which
                        // may be null, and the group id goes in SendTo. chatType comes from the
                        // caller, so the same method serves both group kinds.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/GetChatMessageOfGrouporTaskGroup", MRestService.SerializeContent(new { LastMsgID = tid, ChatType = chatType, SendTo = chatid, TaskId = 0 }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            serverMessages = JsonConvert.DeserializeObject<List<MessageDetials>>(result);

                            // Only the first entry is checked for the -1 placeholder. Later
                            // entries are all looked up and stored, since there is no per-message
                            // check as in GetChatList.
                            if (serverMessages.Count != 0 && serverMessages[0].ChatMsgId != -1)
                            {
                                foreach (var msg in serverMessages)
                                {
                                    // Matched by message id and chat id through the group lookup,
                                    // which is separate from the FindMessageID used for private
                                    // chats.
                                    var oldmsg = SQ.FindMsgIDGroup(msg.ChatMsgId, msg.ChatId);
                                    if (oldmsg == null)
                                    {
                                        if (msg.MsgType == MsgType.Text || msg.MsgType == MsgType.Task)
                                        {
                                            if (msg.MsgType == MsgType.Task)
                                            {
                                                msg.Value = msg.Value;
                                            }
                                        }
                                        else
                                        {
                                            if (Device.RuntimePlatform.Equals("Android"))
                                            {
                                                string url = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                                var filetype = url.Substring(url.LastIndexOf('.'), url.Length - url.LastIndexOf('.'));
                                                DependencyService.Get<IPicture>().DownloadImage(System.IO.Path.GetFileNameWithoutExtension(msg.Value), url, filetype);
                                                msg.Value = DownloadFolder + msg.Value;
                                            }
                                            else
                                            {
                                                msg.Value = Utilities.API_URL + "Uploads/Attachments" + msg.Value;
                                            }
                                        }

                                        if (msg.MSGState == null)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Sent)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Recivied)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Seen)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#2196F3";
                                        }
                                        if (msg.IsDeletedAPI == true)
                                        {
                                            msg.IsDeleted = true;
                                            msg.IsText = true;
                                            msg.IsTask = false;
                                            msg.IsImage = false;
                                            msg.IsFile = false;

                                            if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                            {
                                                msg.Message = "⊘ This Message is deleted";
                                            }
                                            else
                                            {
                                                msg.Message = " ⊘ This Message was deleted";
                                            }
                                        }
                                        // New group messages go through the same AddMessage as
                                        // private ones, after Value, ticks and deletion text are
                                        // set.
                                        SQ.AddMessage(msg);
                                    }

                                    else
                                    {
                                        if (msg.MSGState == null)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Sent)
                                        {
                                            msg.Seen = "✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Recivied)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#959693";
                                        }
                                        if (msg.MSGState == MSGState.Seen)
                                        {
                                            msg.Seen = "✔✔";
                                            msg.SeenColor = "#2196F3";
                                        }
                                        if (msg.IsDeletedAPI == true)
                                        {
                                            msg.IsDeleted = true;
                                            msg.IsText = true;
                                            msg.IsTask = false;
                                            msg.IsImage = false;
                                            msg.IsFile = false;
                                            if (msg.ChatFrom == Utilities.SQlLiteMobileUser.Accid)
                                            {
                                                msg.Message = "⊘ This Message is deleted";
                                            }
                                            else
                                            {
                                                msg.Message = "⊘ This Message was deleted";
                                            }
                                        }
                                        msg.ChatMsgId = msg.ChatMsgId;
                                        // The stored Value replaces the server's, so an attachment
                                        // downloaded when the message was first saved is not
                                        // downloaded again and its local path stays in place.
                                        msg.Value = oldmsg.Value;
                                        SQ.UpdateChat(msg);
                                    }


                                }


                            }
                            return new List<MessageDetials>(serverMessages);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Asks the server to delete group chatID and returns its two-language status text, or an
        /// empty string on reported failure. The local group row remains until the next
        /// GetListOfChatGroupForCurUser reconciles it, and only if the server still lists at least
        /// one group.
        /// </summary>
        public async Task<string> DeleteGroup(int chatID)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    string r = "";
                    try
                    {
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/DeleteChatGroup", MRestService.SerializeContent(new { ID = chatID }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            r = fullresult.ArabicMessage + "\n" + fullresult.EnglishMessage;
                            return r;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return r;
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        /// <summary>
        /// Asks the server to delete message msgID in chat chatID and returns the status text or an
        /// empty string. The local row is left as it is. A later fetch that reports IsDeletedAPI
        /// for the message replaces its stored text with the deleted placeholder.
        /// </summary>
        public async Task<string> DeleteChatMessage(int chatID, int msgID)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                using (MRestService restClient = new MRestService())
                {
                    string r = "";

                    try
                    {
                        // The chat id is sent as ID and the message id as MsgID. These are the
                        // JSON keys the server receives.
                        var result = await restClient.MakePostRequestByHttpClient("api/Chat/DeleteMessage", MRestService.SerializeContent(new { ID = chatID, MsgID = msgID }), true);
                        fullresult = restClient.fullresult;
                        if (restClient.fullresult.Success)
                        {
                            r = fullresult.ArabicMessage + "\n" + fullresult.EnglishMessage;
                            return r;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                    return r;
                }
            }
            else
            {
                throw new Exception("no internet connection");
            }
        }

        #endregion
    }
}

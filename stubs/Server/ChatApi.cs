// Stand-in backend: private, task and group chats, their messages and the groups' members.
namespace ObreRelServer
{
    public static partial class Api
    {
        // ObreRel.Model enums: ChatType PRV 1, Group 2, TaskPRV 3; MsgType Text 1, Image 2, Voice 3, Attachment 4, Task 5; MSGState Sent 1, Recivied 2, Seen 3.
        static readonly string[] ChatTypeNames = { "PRV", "Group", "TaskPRV" };
        static readonly string[] MsgTypeNames = { "Text", "Image", "Voice", "Attachment", "Task" };
        static readonly string[] MsgStateNames = { "Sent", "Recivied", "Seen" };

        /// <summary>Called with every new message and with every message whose state or deletion changed (the live connection's push sets them).</summary>
        public static Action<Message, Chat> MessageAdded, MessageChanged;

        static void ChatRoutes()
        {
            Route("api/Chat/GetChatMessage", GetChat);
            Route("api/Chat/GetChatMessageOfGrouporTaskGroup", GetGroupChat);
            Route("api/Chat/AddNewMessage", AddMessage);
            Route("api/Chat/SendAttatch", AddMessage);
            Route("api/Chat/ChangeChatMessageState", MessageState);
            Route("api/Chat/DeleteMessage", DeleteMessage);
            Route("api/Chat/CreateChatGroup", CreateGroup);
            Route("api/Chat/UpdateChatGroup", UpdateGroup);
            Route("api/Chat/GetListOfChatGroupForCurUser", r =>
            {
                var groups = r.S.Chats.Where(c => c.Kind == "Group" && !c.Deleted && c.Members.Contains(r.User.Id)).OrderByDescending(c => c.Created).Select(c => GroupRow(r.S, c)).ToList();
                // An empty list is one row with ChatId -1, so the app clears the groups it still keeps.
                return Reply.Ok(groups.Count > 0 ? groups : new List<object> { new { ChatId = -1, ChatMsgId = -1, ChatType = 2 } });
            });
            Route("api/Chat/GetMemebersOfChatGroup", r => GroupOf(r, r.Int("ID")) is Chat c ? Reply.Ok(MemberRows(r.S, c)) : NoGroup());
            Route("api/Chat/AddMemeberToChatGroup", AddGroupMembers);
            Route("api/Chat/RemoveMemeberFromChatGroup", RemoveGroupMember);
            Route("api/Chat/DeleteChatGroup", DeleteGroup);
        }

        static Reply NoGroup() => Reply.Fail("This group doesn't exist", "هذه المجموعة غير موجودة");
        static Chat GroupOf(Req r, int id) => r.S.Chats.FirstOrDefault(c => c.Id == id && c.Kind == "Group" && !c.Deleted && c.Members.Contains(r.User.Id));

        /// <summary>The private chat of two users, or their chat about one task; made on first use.</summary>
        static Chat PairChat(Store s, int a, int b, int? taskId)
        {
            var kind = taskId > 0 ? "TaskPRV" : "PRV";
            var c = s.Chats.FirstOrDefault(x => x.Kind == kind && !x.Deleted && x.Members.Contains(a) && x.Members.Contains(b) && x.Members.Count == 2 && (kind == "PRV" || x.TaskId == taskId));
            if (c == null)
            {
                c = new Chat { Id = s.NextId(), Kind = kind, Members = { a, b }, TaskId = kind == "TaskPRV" ? taskId : null, OwnerId = a, Created = Now() };
                s.Chats.Add(c);
            }
            return c;
        }

        public static object MessageRow(Store s, Message m)
        {
            var c = s.Chats.First(x => x.Id == m.ChatId);
            int type = EnumOf(m.MsgType, MsgTypeNames) ?? 1;
            return new
            {
                ChatMsgId = m.Id, ChatId = m.ChatId, ChatFrom = m.From, ChatTo = m.To, FromName = s.UserById(m.From)?.Name,
                ChatType = Array.IndexOf(ChatTypeNames, c.Kind) + 1, TaskId = m.TaskId, MsgType = type, Value = m.Value,
                Message = m.Deleted ? "" : m.Text, MsgDate = m.Date, MSGState = EnumOf(m.State, MsgStateNames), IsDeletedAPI = (bool?)m.Deleted,
                IsText = type == 1, IsImage = type == 2, IsVoice = type == 3, IsFile = type == 4, IsTask = type == 5,
            };
        }

        /// <summary>The chat's messages; an empty chat is one row with ChatMsgId -1 that carries the chat's id.</summary>
        static Reply Messages(Req r, Chat c, bool markSeen)
        {
            var list = r.S.Messages.Where(m => m.ChatId == c.Id).OrderBy(m => m.Id).ToList();
            if (markSeen)
                foreach (var m in list.Where(m => m.From != r.User.Id && m.State != "Seen" && (c.Kind != "Group" || m.To == r.User.Id)))
                {
                    m.State = "Seen";
                    MessageChanged?.Invoke(m, c);
                }
            if (list.Count == 0)
                return Reply.Ok(new[] { new { ChatMsgId = -1, ChatId = c.Id, ChatType = Array.IndexOf(ChatTypeNames, c.Kind) + 1, TaskId = c.TaskId, MsgType = 1 } });
            return Reply.Ok(list.Select(m => MessageRow(r.S, m)).ToList());
        }

        static Reply GetChat(Req r)
        {
            var other = r.S.Colleague(r.User, r.Int("SendTo"));
            if (other == null) return Reply.Fail("This member doesn't exist", "هذا العضو غير موجود");
            var taskId = r.Int("TId") > 0 ? TaskIdOf(r.S, r.Int("TId")) : (int?)null;
            if (taskId != null && r.S.Tasks.All(t => t.Id != taskId)) return NoTask();
            return Messages(r, PairChat(r.S, r.User.Id, other.Id, taskId), true);
        }

        static Reply GetGroupChat(Req r) => GroupOf(r, r.Int("SendTo")) is Chat c ? Messages(r, c, false) : NoGroup();

        /// <summary>A new message (AddNewMessage; SendAttatch brings the file as multipart), kept and sent on to the other side.</summary>
        static Reply AddMessage(Req r)
        {
            var chatId = r.Int("ChatID");
            var to = r.Int("Sendto", "SendTo");
            var taskId = r.IntN("taskId", "TaskId");
            var c = r.S.Chats.FirstOrDefault(x => x.Id == chatId && !x.Deleted && x.Members.Contains(r.User.Id));
            if (c == null)
            {
                if (to <= 0) return NoGroup();
                var other = r.S.Colleague(r.User, to);
                if (other == null) return Reply.Fail("This member doesn't exist", "هذا العضو غير موجود");
                // a task chat only when the message is one of it (ChatType TaskPRV); a task sent into a private chat names its task
                c = PairChat(r.S, r.User.Id, other.Id, taskId > 0 && EnumOf(r.Str("ChatType"), ChatTypeNames) == 3 ? TaskIdOf(r.S, taskId.Value) : null);
            }
            var typeNo = EnumOf(r.Str("MsgType"), MsgTypeNames) ?? 1;
            var file = r.Files.FirstOrDefault();
            var bytes = file.Bytes ?? FromBase64(r.Str("img"));
            var m = new Message
            {
                Id = r.S.NextId(), ChatId = c.Id, From = r.User.Id, To = c.Kind == "Group" ? -1 : c.Members.First(x => x != r.User.Id),
                TaskId = c.TaskId ?? (typeNo == 5 ? taskId : null), MsgType = MsgTypeNames[typeNo - 1], Text = r.Str("Msg") ?? file.FileName ?? "", Date = Now(),
            };
            if (bytes != null)
            {
                var ext = Path.GetExtension(file.FileName ?? "");
                if (string.IsNullOrEmpty(ext)) ext = typeNo switch { 3 => ".mp3", 4 => ".bin", _ => ".jpg" };
                m.Value = Keep(r.S, "Attachments", $"/{m.Id}{ext}", bytes);
            }
            else if (typeNo == 5) m.Value = m.Text;
            r.S.Messages.Add(m);
            var preview = typeNo == 1 ? m.Text : typeNo == 5 ? "Task: " + m.Text : "[" + m.MsgType + "]";
            foreach (var member in c.Members.Where(x => x != r.User.Id))
            {
                if (c.Kind == "Group") Notify(r.S, member, r.User, "1", $"{r.User.Name}: {preview}", groupId: c.Id, groupTitle: c.Title);
                else if (c.Kind == "PRV") Notify(r.S, member, r.User, "0", $"{r.User.Name}: {preview}");
                else
                {
                    // Task chat: "1" when the receiver created the task (UserId the assignee), "2" when it is assigned to the receiver (UserId the creator).
                    var t = r.S.Tasks.First(x => x.Id == c.TaskId);
                    Notify(r.S, member, r.User, "3", $"{r.User.Name} on \"{t.Title}\": {preview}", taskType: t.OwnerId == member ? "1" : "2", taskId: t.Id, userId: r.User.Id);
                }
            }
            MessageAdded?.Invoke(m, c);
            return Reply.Ok(new[] { MessageRow(r.S, m) }, "Message sent", "تم إرسال الرسالة");
        }

        static Reply MessageState(Req r)
        {
            var m = r.S.Messages.FirstOrDefault(x => x.Id == r.Int("msgID"));
            var c = m == null ? null : r.S.Chats.FirstOrDefault(x => x.Id == m.ChatId && x.Members.Contains(r.User.Id));
            if (c == null || m.From == r.User.Id) return Reply.Fail("This message doesn't exist", "هذه الرسالة غير موجودة");
            var state = EnumOf(r.Str("mSGState"), MsgStateNames) ?? 2;
            if (state > (EnumOf(m.State, MsgStateNames) ?? 1))
            {
                m.State = MsgStateNames[Math.Clamp(state, 1, 3) - 1];
                MessageChanged?.Invoke(m, c);
            }
            return Reply.Ok("", "Message state saved", "تم حفظ حالة الرسالة");
        }

        static Reply DeleteMessage(Req r)
        {
            var m = r.S.Messages.FirstOrDefault(x => x.Id == r.Int("MsgID") && (r.Int("ID") == 0 || x.ChatId == r.Int("ID")));
            if (m == null) return Reply.Fail("This message doesn't exist", "هذه الرسالة غير موجودة");
            if (m.From != r.User.Id) return Reply.Fail("Only its sender can delete a message", "حذف الرسالة لمرسلها فقط");
            m.Deleted = true;
            if (m.Value != null && m.MsgType != "Task") r.S.RemoveFile("/Attachments" + m.Value);
            MessageChanged?.Invoke(m, r.S.Chats.First(x => x.Id == m.ChatId));
            return Reply.Ok("", "Message deleted", "تم حذف الرسالة");
        }

        static object GroupRow(Store s, Chat c) => new
        {
            ChatId = c.Id, ChatMsgId = -1, ChatType = 2, Title = c.Title, icon = Base64Of(s, "Attachments", c.IconPath),
            CreatedDate = c.Created.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"), MsgDate = c.Created, Message = c.Title, MsgType = 1, ChatFrom = c.OwnerId,
        };

        static List<object> MemberRows(Store s, Chat c) => c.Members.Select(s.UserById).Where(u => u != null)
            .Select(u => (object)new { Contact_ID = u.Id, GroupID = c.Id, EnglishName = u.Name, Pic = Base64Of(s, "ProfilePictures", u.PicPath) }).ToList();

        static void SetIcon(Req r, Chat c)
        {
            if (FromBase64(r.Str("Icon")) is byte[] icon) c.IconPath = Keep(r.S, "Attachments", $"/groups/{c.Id}.jpg", icon);
        }

        static Reply CreateGroup(Req r)
        {
            var title = r.Str("Title");
            if (string.IsNullOrWhiteSpace(title)) return Reply.Fail("Enter the group's name", "أدخل اسم المجموعة");
            var c = new Chat { Id = r.S.NextId(), Kind = "Group", Title = title, OwnerId = r.User.Id, Created = r.Date("CreateDate") ?? Now() };
            c.Members.Add(r.User.Id);
            foreach (var id in r.Ids("Memebrs", "Members"))
                if (!c.Members.Contains(id) && r.S.Colleague(r.User, id) != null) c.Members.Add(id);
            SetIcon(r, c);
            r.S.Chats.Add(c);
            foreach (var member in c.Members.Where(x => x != r.User.Id))
                Notify(r.S, member, r.User, "1", $"{r.User.Name} added you to the group {c.Title}", groupId: c.Id, groupTitle: c.Title);
            return Reply.Ok(new[] { GroupRow(r.S, c) }, "Group created", "تم إنشاء المجموعة");
        }

        static Reply UpdateGroup(Req r)
        {
            var c = GroupOf(r, r.Int("ID"));
            if (c == null) return NoGroup();
            if (r.Has("Title")) c.Title = r.Str("Title");
            SetIcon(r, c);
            return Reply.Ok(new[] { GroupRow(r.S, c) }, "Group saved", "تم حفظ المجموعة");
        }

        static Reply AddGroupMembers(Req r)
        {
            var c = GroupOf(r, r.Int("ChatID"));
            if (c == null) return NoGroup();
            foreach (var id in r.Ids("Members"))
                if (!c.Members.Contains(id) && r.S.Colleague(r.User, id) != null)
                {
                    c.Members.Add(id);
                    Notify(r.S, id, r.User, "1", $"{r.User.Name} added you to the group {c.Title}", groupId: c.Id, groupTitle: c.Title);
                }
            return Reply.Ok(MemberRows(r.S, c), "Members added", "تمت إضافة الأعضاء");
        }

        static Reply RemoveGroupMember(Req r)
        {
            var c = GroupOf(r, r.Int("ChatID"));
            if (c == null) return NoGroup();
            var id = r.Int("MemberID");
            if (id != r.User.Id && c.OwnerId != r.User.Id) return Reply.Fail("Only the group's creator can remove members", "إزالة الأعضاء لمنشئ المجموعة فقط");
            if (!c.Members.Remove(id)) return Reply.Fail("This member is not in the group", "هذا العضو ليس في المجموعة");
            return Reply.Ok("", "Member removed", "تمت إزالة العضو");
        }

        static Reply DeleteGroup(Req r)
        {
            var c = GroupOf(r, r.Int("ID"));
            if (c == null) return NoGroup();
            if (c.OwnerId != r.User.Id) return Reply.Fail("Only the group's creator can delete it", "حذف المجموعة لمنشئها فقط");
            c.Deleted = true;
            return Reply.Ok("", "Group deleted", "تم حذف المجموعة");
        }
    }
}

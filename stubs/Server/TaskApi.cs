// Stand-in backend: tasks, assignees, to-dos, reviews, approval requests, attachments and notifications.
using Newtonsoft.Json.Linq;

namespace ObreRelServer
{
    public static partial class Api
    {
        // Enum names as the app's ObreRel.Model enums number them (first name = 1).
        static readonly string[] PeriodNames = { "Daliy", "Weekly", "Monthly", "Yearly" };
        static readonly string[] GroupTaskNames = { "Task", "Event", "Party" };
        static readonly string[] PriorityNames = { "Normal", "Important", "Critical" }; // from 0

        /// <summary>An enum value sent as a number or as its name; names[i] has the value i + first.</summary>
        public static int? EnumOf(string raw, string[] names, int first = 1)
        {
            if (string.IsNullOrWhiteSpace(raw) || raw == "null") return null;
            if (int.TryParse(raw, out var i)) return i;
            var k = Array.FindIndex(names, n => n.Equals(raw.Trim(), StringComparison.OrdinalIgnoreCase));
            return k < 0 ? null : k + first;
        }

        static void TaskRoutes()
        {
            Route("api/Company/CreateTask", CreateTask);
            Route("api/Company/UpdateTask", UpdateTask);
            Route("api/Company/UpdateTaskAmeterOfMemeber", UpdateAmeter);
            Route("api/Company/RateUserTask", r => Rate(r, AssignmentOf(r.S, r.Int("UserTaskId", "id"), r.User.Id), (float?)r.Num("Rate", "rate")));
            Route("api/Company/GetTasksOfCurUser", InboxTasks);
            Route("api/Company/GetUserCreatedTasks", r => Reply.Ok(r.S.Tasks.Where(t => t.OwnerId == r.User.Id && !t.Deleted)
                .OrderByDescending(t => t.Created).Select(t => OwnerRow(r.S, t)).ToList())); // every page: the app drops the rows a reply leaves out
            Route("api/Company/GetTasksOfTeamMemebr", r =>
            {
                var member = r.Int("mineLastRowId");
                return Reply.Ok(Live(r.S).Where(a => r.S.TaskById(a.TaskId).OwnerId == r.User.Id && (member == 0 || a.UserId == member))
                    .OrderByDescending(a => a.Assigned).Select(a => AssignRow(r.S, a)).ToList());
            });
            Route("api/Company/GetMyTeamTasks", r => Reply.Ok(TeamOf(r.S, r.User).SelectMany(u => Live(r.S).Where(a => a.UserId == u.Id))
                .OrderByDescending(a => a.Assigned).Select(a => AssignRow(r.S, a)).ToList()));
            Route("api/Company/GetUserTaskDeatail", TaskDetail);
            Route("api/Company/GetTaskByID", r => One(r.S, r.Has("loc") ? AssignmentOf(r.S, r.Int("tid"), r.User.Id) : AssignmentOf(r.S, r.Int("tid"), r.Int("id"))));
            Route("api/Company/GetUserOwnerTaskDetail", r => r.S.TaskById(TaskIdOf(r.S, r.Int("id"))) is TaskItem t ? Reply.Ok(new[] { OwnerRow(r.S, t) }) : NoTask());
            Route("api/Company/GetUsersOfAtaskState", r =>
            {
                var taskId = TaskIdOf(r.S, r.Int("userId", "id"));
                return Reply.Ok(Live(r.S).Where(a => a.TaskId == taskId).Select(a => StateRow(r.S, a)).ToList());
            });
            Route("api/Company/GetOwnerTaskDetailTeamMemebrs", r =>
            {
                var taskId = TaskIdOf(r.S, r.Int("id"));
                return Reply.Ok(Live(r.S).Where(a => a.TaskId == taskId).Select(a => r.S.UserById(a.UserId))
                    .Select(u => new { AccId = u.Id, ArName = u.ArName ?? "", EnglishName = u.Name ?? "", Pic = u.PicPath ?? "" }).ToList());
            });
            Route("api/Company/AddUserToTask", r => AddAssignees(r, r.Int("taskId"), new List<int> { r.Int("userId") }, null));
            Route("api/Company/RemoveUserfromTask", RemoveAssignee);
            Route("api/Company/ForwardTask", r => AddAssignees(r, r.Int("Item2", "TaskID"), r.Ids("Item3", "teams"), r.IntN("Item1", "ForWordID")));
            Route("api/Company/DeleteTask", r => DeleteTask(r, r.Int("Id")));
            Route("api/Company/ChangeISDeltedTask", ChangeIsDeleted);
            Route("api/Staff/CreateTasksNotFinished", RepeatTasks);

            Route("api/Company/GetTodo", r =>
            {
                var taskId = TaskIdOf(r.S, r.Int("taskid", "id"));
                return Reply.Ok(r.S.Todos.Where(d => d.UserId == null && d.TaskId == taskId).Select(d => r.Has("taskid")
                    ? (object)new { ToDoListId = d.Id, Id = d.TaskId, ToDoTextAR = d.Title, ToDoTextEn = d.Title, TaskId = d.TaskId, Title = d.Title }
                    : new { Id = d.Id, TaskId = d.TaskId, Title = d.Title, ToDoListId = d.Id, ToDoTextAR = d.Title }).ToList());
            });
            Route("api/Company/GetUserTodoList", UserTodos);
            Route("api/Company/AddToDo", r => AddTodo(r, r.Int("taskId"), null));
            Route("api/Company/AddNewToDoToUser", r => AddTodo(r, r.Int("taskId"), r.Int("userId")));
            Route("api/Company/EditToDo", EditTodo);
            Route("api/Company/RemoveToDo", r => RemoveTodo(r, r.Int("todoid")));
            Route("api/Company/RemoveToDoOfUser", r => RemoveTodo(r, r.Int("todoId")));
            Route("api/Company/UpdateTodoState", TodoState);

            Route("api/Company/GetUserReviews", UserReviews);
            Route("api/Company/AddReview", AddReview);
            Route("api/Company/DeleteReview", DeleteReview);

            Route("api/Company/GetUserNeedApprovedTasks", r => Reply.Ok(WaitingApprovals(r)));
            Route("api/Company/GetUserUnAppprovedTask", r => Reply.Ok(WaitingApprovals(r)));
            Route("api/Company/ApproveUserTask", r => Approve(r, r.Int("Id")));
            Route("api/Company/UpdateUserNeedApprovedTasks", r => Approve(r, r.Int("id")));
            Route("api/Company/RejectUserTask", r => Reject(r, r.Int("Id"), r.Int("RejectorId"), r.Str("RejectedReason")));
            Route("api/Company/RejectTask", r => Reject(r, r.Int("id"), r.Int("userID"), r.Str("reason")));

            Route("api/Company/GetAttachments", r =>
            {
                var taskId = TaskIdOf(r.S, r.Int("ID"));
                return Reply.Ok(r.S.Attachments.Where(x => x.TaskId == taskId).Select(AttachRow).ToList());
            });
            Route("api/Company/DeleteAttachments", DeleteAttachment);
            Route("api/Company/UploadFiles", Upload);
            Route("api/Company/AttatchTask", Upload);

            Route("api/Company/GetNotificationList", NotificationList);
            Route("api/Company/GetNotificationPanel", NotificationList);
            Route("api/Company/ReadNotificationById", r =>
            {
                var n = r.S.Notifications.FirstOrDefault(x => x.Id == r.Int("NotificationId") && x.ToUserId == r.User.Id);
                if (n == null) return Reply.Fail("Notification not found", "الإشعار غير موجود");
                n.Seen = true;
                return Reply.Ok("");
            });
        }

        static Reply NoTask() => Reply.Fail("This task doesn't exist", "هذه المهمة غير موجودة");
        static Reply One(Store s, Assignment a) => a == null ? NoTask() : Reply.Ok(new[] { AssignRow(s, a) });

        /// <summary>Assignments that are in force: not removed, not waiting for approval, of a task that exists.</summary>
        static IEnumerable<Assignment> Live(Store s) => s.Assignments.Where(a => !a.Deleted && !a.Pending && s.TaskById(a.TaskId) != null);

        /// <summary>A task id from an id that names a task or one of its assignments.</summary>
        static int TaskIdOf(Store s, int id) => s.Tasks.Any(t => t.Id == id) ? id : s.Assignments.FirstOrDefault(a => a.Id == id)?.TaskId ?? id;

        /// <summary>The assignment named by its own id, or by a task id and the assignee.</summary>
        static Assignment AssignmentOf(Store s, int id, int userId) =>
            s.Assignments.FirstOrDefault(a => a.Id == id && !a.Deleted)
            ?? s.Assignments.FirstOrDefault(a => a.TaskId == id && a.UserId == userId && !a.Deleted)
            ?? s.Assignments.Where(a => a.TaskId == id && !a.Deleted).Take(2).ToList() switch { { Count: 1 } one => one[0], _ => null };

        static string RDays(TaskItem t, Assignment a = null)
        {
            if (a != null && a.Ameter >= 100) return "Done";
            if (t.End == null) return "";
            var days = (t.End.Value.Date - DateTime.Now.Date).Days;
            return t.End < DateTime.Now ? "Ended" : days == 0 ? "Today" : days + " days";
        }

        static string PriorityColor(int p) => p switch { 2 => "#F44336", 1 => "#FF9800", _ => "#4CAF50" };

        /// <summary>One assignee's view of a task (TaskOfCurUser, TaskOfTeamMember and TaskOfMyTeam read it).</summary>
        static object AssignRow(Store s, Assignment a)
        {
            var t = s.Tasks.First(x => x.Id == a.TaskId);
            var owner = s.UserById(t.OwnerId); var user = s.UserById(a.UserId);
            return new
            {
                Id = a.Id, TaskId = (int?)t.Id, UserId = (int?)a.UserId, Owner = (int?)t.OwnerId, OwnerName = owner?.Name, UserName = user?.Name,
                Title = t.Title, Decription = t.Description, From = t.Start, To = t.End, Finishdate = a.Finished, Assigneddate = (DateTime?)a.Assigned,
                Ameter = (float?)a.Ameter, Rate = a.Rate, IsRated = (bool?)(a.Rate != null), GroupTaskType = (int?)t.GroupTaskType,
                State = (int?)(a.Ameter >= 100 ? 2 : 1), TaskState = a.Ameter >= 100 ? "Done" : "Running", TaskRepeatedPeriod = t.RepeatPeriod,
                Priority = (int?)t.Priority, RDays = RDays(t, a), IsDeleted = (bool?)(a.Deleted || t.Deleted), SeenState = (int?)a.SeenState,
                ColorHex = PriorityColor(t.Priority),
            };
        }

        /// <summary>The creator's view of a task (TasksOfCurOwner).</summary>
        static object OwnerRow(Store s, TaskItem t)
        {
            var list = s.Assignments.Where(a => a.TaskId == t.Id && !a.Deleted).ToList();
            var live = list.Where(a => !a.Pending).ToList();
            return new
            {
                Id = t.Id, TaskId = (int?)t.Id, Owner = (int?)t.OwnerId, UserId = list.FirstOrDefault()?.UserId, Title = t.Title, Decription = t.Description,
                From = t.Start, To = t.End, Finishdate = live.Count > 0 && live.All(a => a.Finished != null) ? live.Max(a => a.Finished) : null,
                Assigneddate = (DateTime?)t.Created, AssigneddateString = t.Created.ToString("dddd, dd MMMM yyyy"), Priority = (int?)t.Priority,
                Repeated = t.Repeated, TaskRepeatedPeriod = t.RepeatPeriod, EndTimeForRepeat = t.EndRepeat, GroupTaskType = (int?)t.GroupTaskType,
                State = (int?)t.State, Ameter = (float?)(live.Count == 0 ? 0 : live.Average(a => a.Ameter)), NumberOfAssigned = (int?)list.Count, RDays = RDays(t),
            };
        }

        /// <summary>One assignee's state of a task (TeamTasksList).</summary>
        static object StateRow(Store s, Assignment a)
        {
            var t = s.Tasks.First(x => x.Id == a.TaskId);
            return new
            {
                Id = (int?)a.Id, TaskId = (int?)a.TaskId, UserId = (int?)a.UserId, Title = t.Title, UserName = s.UserById(a.UserId)?.Name,
                State = (int?)(a.Ameter >= 100 ? 2 : 1), Ameter = (float?)a.Ameter, Rate = a.Rate, Finishdate = a.Finished,
            };
        }

        /// <summary>Creates an assignment; it waits for approval when the creator is neither the
        /// member's manager nor the company owner.</summary>
        static Assignment Assign(Req r, TaskItem t, User member, bool notify = true)
        {
            var existing = r.S.Assignments.FirstOrDefault(a => a.TaskId == t.Id && a.UserId == member.Id && !a.Deleted);
            if (existing != null) return existing;
            var a = new Assignment { Id = r.S.NextId(), TaskId = t.Id, UserId = member.Id, ById = r.User.Id, Assigned = Now(), Changed = Now() };
            var approverId = member.ManagerId;
            a.Pending = member.Id != r.User.Id && r.User.AccountType != 1 && approverId != r.User.Id && r.S.UserById(approverId) != null;
            r.S.Assignments.Add(a);
            if (a.Pending)
            {
                var ap = new Approval { Id = r.S.NextId(), TaskId = t.Id, UserId = member.Id, ById = r.User.Id, ApproverId = approverId, Date = Now() };
                r.S.Approvals.Add(ap);
                Notify(r.S, approverId, r.User, "4", $"{r.User.Name} asks to assign \"{t.Title}\" to {member.Name}", taskType: "1", taskId: t.Id, userId: member.Id);
            }
            else if (notify && member.Id != r.User.Id)
                Notify(r.S, member.Id, r.User, "2", $"New task: {t.Title}", taskType: "2", taskId: t.Id, userId: member.Id);
            return a;
        }

        static Reply CreateTask(Req r)
        {
            var title = r.Str("Title", "title");
            if (string.IsNullOrWhiteSpace(title)) return Reply.Fail("Enter the task title", "أدخل عنوان المهمة");
            var t = new TaskItem
            {
                Id = r.S.NextId(), OwnerId = r.User.Id, CompanyId = r.User.CompanyId, Title = title, Description = r.Str("Decription", "Description"),
                Start = r.Date("StartDate") ?? Now(), End = r.Date("EndDate"), Priority = EnumOf(r.Str("Priority"), PriorityNames, 0) ?? 0,
                GroupTaskType = EnumOf(r.Str("GroupTaskType"), GroupTaskNames) ?? 1, Repeated = r.Bool("IsReapted"),
                RepeatPeriod = EnumOf(r.Str("TaskRepeatedPeriod"), PeriodNames), EndRepeat = r.Date("EndTimeForRepeat"), State = r.IntN("State") ?? 3, Created = Now(),
            };
            t.LastRepeat = t.Start?.Date;
            r.S.Tasks.Add(t);
            var members = r.Ids("AssignToList");
            if (members.Count == 0) members.Add(r.User.Id);
            foreach (var id in members.Distinct())
                if (r.S.Colleague(r.User, id) is User m) Assign(r, t, m);
            foreach (var text in TodoTexts(r.Str("TodoList")))
                r.S.Todos.Add(new Todo { Id = r.S.NextId(), TaskId = t.Id, Title = text });
            return Reply.Ok(new[] { CreatedRow(t) }, "Task created", "تم إنشاء المهمة");
        }

        static object CreatedRow(TaskItem t) => new
        {
            Id = t.Id, OwnerId = (int?)t.OwnerId, RefernceTask = t.FromTaskId, title = t.Title, Description = t.Description, StartDate = t.Start, EndDate = t.End,
            GroupTaskType = t.GroupTaskType, State = t.State, IsDeleted = (bool?)t.Deleted,
        };

        /// <summary>To-do texts of a new task: a JSON array (of texts or of to-do rows), else lines or '|'/','-separated texts.</summary>
        static IEnumerable<string> TodoTexts(string v)
        {
            if (string.IsNullOrWhiteSpace(v)) return Enumerable.Empty<string>();
            if (v.TrimStart().StartsWith("["))
            {
                try
                {
                    return JArray.Parse(v).Select(x => x is JObject o
                        ? (o.Properties().FirstOrDefault(p => new[] { "Title", "ToDoTextAR", "Todo", "Text", "Description" }.Contains(p.Name, StringComparer.OrdinalIgnoreCase))?.Value.ToString())
                        : x.ToString()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                }
                catch (Newtonsoft.Json.JsonException) { }
            }
            var sep = v.Contains('\n') ? '\n' : v.Contains('|') ? '|' : ',';
            return v.Split(sep).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        static bool CanEdit(Req r, TaskItem t) => t.OwnerId == r.User.Id;

        static void NotifyAssignees(Req r, TaskItem t, string text)
        {
            foreach (var a in r.S.Assignments.Where(a => a.TaskId == t.Id && !a.Pending && a.UserId != r.User.Id).ToList())
            {
                a.Changed = Now();
                Notify(r.S, a.UserId, r.User, "2", text, taskType: "2", taskId: t.Id, userId: a.UserId);
            }
        }

        static Reply UpdateTask(Req r)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, r.Int("taskid")));
            if (t == null) return NoTask();
            if (!CanEdit(r, t)) return Reply.Fail("Only the task's creator can edit it", "تعديل المهمة لمنشئها فقط");
            if (r.Has("title")) t.Title = r.Str("title");
            if (r.Fields.ContainsKey("description")) t.Description = r.Str("description");
            t.Start = r.Date("startDate") ?? t.Start; t.End = r.Date("endDate") ?? t.End;
            t.Priority = EnumOf(r.Str("priority"), PriorityNames, 0) ?? t.Priority;
            t.GroupTaskType = EnumOf(r.Str("groupTaskType"), GroupTaskNames) ?? t.GroupTaskType;
            if (r.Fields.ContainsKey("isReapted")) t.Repeated = r.Bool("isReapted");
            if (r.Fields.ContainsKey("taskRepeatedPeriodDB")) t.RepeatPeriod = EnumOf(r.Str("taskRepeatedPeriodDB"), PeriodNames);
            t.EndRepeat = r.Date("EndRepeat") ?? t.EndRepeat;
            NotifyAssignees(r, t, $"The task \"{t.Title}\" was updated");
            return Reply.Ok("", "Task saved", "تم حفظ المهمة");
        }

        static Reply UpdateAmeter(Req r)
        {
            var a = AssignmentOf(r.S, r.Int("taskid"), r.Int("userid"));
            var t = a == null ? null : r.S.TaskById(a.TaskId);
            if (t == null) return NoTask();
            if (a.UserId != r.User.Id && t.OwnerId != r.User.Id) return Reply.Fail("This task is not yours", "هذه المهمة ليست لك");
            var percent = (float)Math.Clamp(r.Num("percen") ?? a.Ameter, 0, 100);
            if (percent != a.Ameter)
            {
                a.Ameter = percent; a.Finished = percent >= 100 ? Now() : null;
            }
            if (t.OwnerId == r.User.Id && r.Num("rate") is double rate && rate > 0) a.Rate = (float)rate;
            a.Changed = Now();
            if (r.User.Id == a.UserId && t.OwnerId != a.UserId)
                Notify(r.S, t.OwnerId, r.User, "2", $"{r.User.Name}: \"{t.Title}\" is {a.Ameter:0}% done", taskType: "1", taskId: t.Id, userId: a.UserId);
            else if (r.User.Id != a.UserId)
                Notify(r.S, a.UserId, r.User, "2", $"\"{t.Title}\" progress set to {a.Ameter:0}%" + (a.Rate != null ? $", rated {a.Rate}" : ""), taskType: "2", taskId: t.Id, userId: a.UserId);
            return Reply.Ok("", "Progress saved", "تم حفظ نسبة الإنجاز");
        }

        static Reply Rate(Req r, Assignment a, float? rate)
        {
            var t = a == null ? null : r.S.TaskById(a.TaskId);
            if (t == null) return NoTask();
            if (t.OwnerId != r.User.Id) return Reply.Fail("Only the task's creator can rate it", "تقييم المهمة لمنشئها فقط");
            a.Rate = rate; a.Changed = Now();
            Notify(r.S, a.UserId, r.User, "2", $"{r.User.Name} rated your task \"{t.Title}\": {rate}", taskType: "2", taskId: t.Id, userId: a.UserId);
            return Reply.Ok("", "Rating saved", "تم حفظ التقييم");
        }

        static Reply InboxTasks(Req r)
        {
            var since = r.Date("Date");
            var list = r.S.Assignments.Where(a => a.UserId == r.User.Id && !a.Pending && r.S.Tasks.Any(t => t.Id == a.TaskId)
                && (since == null ? !a.Deleted && r.S.TaskById(a.TaskId) != null : a.Changed >= since)).OrderByDescending(a => a.Assigned).ToList();
            foreach (var a in list.Where(a => a.SeenState == 2)) a.SeenState = 3;
            return Reply.Ok(list.Select(a => AssignRow(r.S, a)).ToList());
        }

        static Reply TaskDetail(Req r)
        {
            int id = r.Int("Id"), user = r.Int("UserId");
            // Id 0: UserId holds a task of the caller's (the notification's form).
            var a = id == 0 ? AssignmentOf(r.S, user, r.User.Id) : AssignmentOf(r.S, id, user == 0 ? r.User.Id : user);
            if (a == null || r.S.TaskById(a.TaskId) == null) return NoTask();
            if (a.UserId == r.User.Id && a.SeenState != 4) { a.SeenState = 4; a.Changed = Now(); }
            return One(r.S, a);
        }

        static Reply AddAssignees(Req r, int taskId, List<int> members, int? requestId)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, taskId));
            if (t == null) return NoTask();
            var request = requestId == null ? null : OpenRequests(r).FirstOrDefault(x => x.Id == requestId);
            if (!CanEdit(r, t) && request == null && !r.S.Assignments.Any(a => a.TaskId == t.Id && a.UserId == r.User.Id && !a.Deleted))
                return Reply.Fail("This task is not yours", "هذه المهمة ليست لك");
            var users = members.Distinct().Select(id => r.S.Colleague(r.User, id)).Where(u => u != null).ToList();
            if (users.Count == 0) return Reply.Fail("Please select at least one member", "اختر عضوا واحدا على الأقل");
            if (request != null)
            {
                // A forwarded request: the member it was for is replaced by the chosen ones.
                request.Status = 3;
                var old = r.S.Assignments.FirstOrDefault(a => a.TaskId == t.Id && a.UserId == request.UserId && a.Pending && !a.Deleted);
                if (old != null) { old.Deleted = true; old.Changed = Now(); }
            }
            foreach (var u in users) Assign(r, t, u);
            if (t.OwnerId != r.User.Id)
                Notify(r.S, t.OwnerId, r.User, "2", $"{r.User.Name} forwarded \"{t.Title}\" to {string.Join(", ", users.Select(u => u.Name))}", taskType: "1", taskId: t.Id, userId: users[0].Id);
            return Reply.Ok("", "The task was sent to the members", "تم إرسال المهمة إلى الأعضاء");
        }

        static Reply RemoveAssignee(Req r)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, r.Int("taskId")));
            if (t == null) return NoTask();
            if (!CanEdit(r, t)) return Reply.Fail("Only the task's creator can remove members", "إزالة الأعضاء لمنشئ المهمة فقط");
            var a = r.S.Assignments.FirstOrDefault(x => x.TaskId == t.Id && x.UserId == r.Int("UserId") && !x.Deleted);
            if (a == null) return Reply.Fail("This member is not on the task", "هذا العضو ليس في المهمة");
            a.Deleted = true; a.Changed = Now();
            Notify(r.S, a.UserId, r.User, "2", $"You were removed from \"{t.Title}\"", taskType: "2", taskId: t.Id, userId: a.UserId);
            return Reply.Ok("", "Member removed from the task", "تمت إزالة العضو من المهمة");
        }

        static Reply DeleteTask(Req r, int id)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, id));
            if (t == null) return NoTask();
            if (!CanEdit(r, t)) return Reply.Fail("Only the task's creator can delete it", "حذف المهمة لمنشئها فقط");
            t.Deleted = true;
            NotifyAssignees(r, t, $"The task \"{t.Title}\" was deleted");
            foreach (var a in r.S.Assignments.Where(a => a.TaskId == t.Id)) { a.Deleted = true; a.Changed = Now(); }
            foreach (var ap in r.S.Approvals.Where(x => x.TaskId == t.Id && x.Status == 0)) ap.Status = 2;
            return Reply.Ok("", "Task deleted", "تم حذف المهمة");
        }

        static Reply ChangeIsDeleted(Req r)
        {
            var id = TaskIdOf(r.S, r.Int("Id"));
            var t = r.S.Tasks.FirstOrDefault(x => x.Id == id);
            if (t == null) return NoTask();
            if (t.OwnerId == r.User.Id && !t.Deleted) return DeleteTask(r, id);
            // An assignee acknowledges the deletion: the task leaves its list for good.
            r.S.Assignments.RemoveAll(a => a.TaskId == id && a.UserId == r.User.Id && (a.Deleted || t.Deleted));
            return Reply.Ok("", "Task removed", "تمت إزالة المهمة");
        }

        /// <summary>Today's occurrences of the company's repeated tasks, once per period.</summary>
        static Reply RepeatTasks(Req r)
        {
            var today = DateTime.Now.Date; int made = 0;
            foreach (var t in r.S.Tasks.Where(t => t.CompanyId == r.User.CompanyId && !t.Deleted && t.Repeated == true && t.RepeatPeriod != null).ToList())
            {
                if (t.EndRepeat != null && t.EndRepeat.Value.Date < today) continue;
                var last = t.LastRepeat ?? t.Start?.Date ?? t.Created.Date;
                var next = t.RepeatPeriod switch { 1 => last.AddDays(1), 2 => last.AddDays(7), 3 => last.AddMonths(1), _ => last.AddYears(1) };
                if (next > today) continue;
                t.LastRepeat = today;
                var span = t.End - t.Start;
                var copy = new TaskItem
                {
                    Id = r.S.NextId(), OwnerId = t.OwnerId, CompanyId = t.CompanyId, Title = t.Title, Description = t.Description, Priority = t.Priority,
                    GroupTaskType = t.GroupTaskType, State = t.State, Start = today.Add(t.Start?.TimeOfDay ?? TimeSpan.Zero), Created = Now(), FromTaskId = t.Id,
                };
                copy.End = span == null ? null : copy.Start + span;
                r.S.Tasks.Add(copy);
                var owner = r.S.UserById(t.OwnerId);
                var asOwner = new Req { S = r.S, User = owner };
                foreach (var a in r.S.Assignments.Where(a => a.TaskId == t.Id && !a.Deleted && !a.Pending).ToList())
                    if (r.S.UserById(a.UserId) is User m) Assign(asOwner, copy, m);
                foreach (var d in r.S.Todos.Where(d => d.TaskId == t.Id).ToList())
                    r.S.Todos.Add(new Todo { Id = r.S.NextId(), TaskId = copy.Id, UserId = d.UserId, Title = d.Title });
                made++;
            }
            return Reply.Ok("", made + " repeated tasks created", $"تم إنشاء {made} من المهام المتكررة");
        }

        static Reply UserTodos(Req r)
        {
            var taskId = TaskIdOf(r.S, r.Int("Id", "id", "ID"));
            var user = r.Int("UserId", "userid", "UserID");
            if (user == 0) user = r.User.Id;
            return Reply.Ok(r.S.Todos.Where(d => d.TaskId == taskId && (d.UserId == null || d.UserId == user))
                .Select(d => new { Id = d.Id, Title = d.Title, State = (int?)(d.States.TryGetValue(user, out var st) ? st : 4), TaskId = (int?)taskId, UserId = (int?)user }).ToList());
        }

        static Reply AddTodo(Req r, int taskId, int? userId)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, taskId));
            if (t == null) return NoTask();
            var text = r.Str("Todo");
            if (string.IsNullOrWhiteSpace(text)) return Reply.Fail("Enter the to-do", "أدخل المهمة الفرعية");
            var d = new Todo { Id = r.S.NextId(), TaskId = t.Id, UserId = userId, Title = text, Remind = r.Date("remidateDate") };
            r.S.Todos.Add(d);
            if (userId is int u && u != r.User.Id) Notify(r.S, u, r.User, "2", $"New to-do on \"{t.Title}\": {text}", taskType: "2", taskId: t.Id, userId: u);
            else if (userId == null) NotifyAssignees(r, t, $"New to-do on \"{t.Title}\": {text}");
            return Reply.Ok(new[] { new { Id = d.Id, Title = d.Title, TaskId = d.TaskId, UserId = d.UserId, State = 4 } }, "To-do added", "تمت إضافة المهمة الفرعية");
        }

        static Reply EditTodo(Req r)
        {
            var d = r.S.Todos.FirstOrDefault(x => x.Id == r.Int("id"));
            if (d == null) return Reply.Fail("This to-do doesn't exist", "المهمة الفرعية غير موجودة");
            d.Title = r.Str("todo") ?? d.Title;
            return Reply.Ok("", "To-do saved", "تم حفظ المهمة الفرعية");
        }

        static Reply RemoveTodo(Req r, int id)
        {
            if (r.S.Todos.RemoveAll(x => x.Id == id) == 0) return Reply.Fail("This to-do doesn't exist", "المهمة الفرعية غير موجودة");
            return Reply.Ok("", "To-do removed", "تم حذف المهمة الفرعية");
        }

        static Reply TodoState(Req r)
        {
            var d = r.S.Todos.FirstOrDefault(x => x.Id == r.Int("id"));
            if (d == null) return Reply.Fail("This to-do doesn't exist", "المهمة الفرعية غير موجودة");
            var user = r.Int("userId"); if (user == 0) user = r.User.Id;
            var raw = r.Str("stateVal");
            d.States[user] = raw != null && raw.Equals("Done", StringComparison.OrdinalIgnoreCase) ? 2 : raw != null && raw.Equals("Pending", StringComparison.OrdinalIgnoreCase) ? 4 : r.Int("stateVal");
            var t = r.S.TaskById(d.TaskId);
            if (t != null && user == r.User.Id && t.OwnerId != user)
                Notify(r.S, t.OwnerId, r.User, "2", $"{r.User.Name} {(d.States[user] == 2 ? "finished" : "reopened")} \"{d.Title}\" of \"{t.Title}\"", taskType: "1", taskId: t.Id, userId: user);
            return Reply.Ok("", "To-do saved", "تم حفظ المهمة الفرعية");
        }

        static Reply AddReview(Req r)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, r.Int("taskId")));
            if (t == null) return NoTask();
            var v = new Review { Id = r.S.NextId(), TaskId = t.Id, UserId = r.Int("userId"), ById = r.User.Id, Text = r.Str("comment"), Rate = r.Num("rate") ?? 0, Date = Now() };
            r.S.Reviews.Add(v);
            var a = r.S.Assignments.FirstOrDefault(x => x.TaskId == t.Id && x.UserId == v.UserId && !x.Deleted);
            if (a != null && t.OwnerId == r.User.Id && v.Rate > 0) { a.Rate = (float)v.Rate; a.Changed = Now(); }
            var to = r.User.Id == t.OwnerId ? v.UserId : t.OwnerId;
            if (to != r.User.Id && r.S.UserById(to) != null)
                Notify(r.S, to, r.User, "2", $"{r.User.Name} commented on \"{t.Title}\": {v.Text}", taskType: to == t.OwnerId ? "1" : "2", taskId: t.Id, userId: v.UserId);
            return Reply.Ok("", "Comment added", "تمت إضافة التعليق");
        }

        static Reply UserReviews(Req r)
        {
            var taskId = TaskIdOf(r.S, r.Int("id"));
            var user = r.Int("userid");
            return Reply.Ok(r.S.Reviews.Where(v => v.TaskId == taskId && (user == 0 || v.UserId == user)).OrderByDescending(v => v.Date).Select(v =>
            {
                var by = r.S.UserById(v.ById);
                return new { Id = v.Id, TaskId = v.TaskId, CommentText = v.Text, DateOfComment = v.Date, Rate = v.Rate, ByName = by?.Name, ByPic = Base64Of(r.S, "ProfilePictures", by?.PicPath) };
            }).ToList());
        }

        static Reply DeleteReview(Req r)
        {
            var v = r.S.Reviews.FirstOrDefault(x => x.Id == r.Int("reviewId"));
            if (v == null) return Reply.Fail("This comment doesn't exist", "التعليق غير موجود");
            if (v.ById != r.User.Id) return Reply.Fail("Only its writer can delete a comment", "حذف التعليق لكاتبه فقط");
            r.S.Reviews.Remove(v);
            return Reply.Ok("", "Comment deleted", "تم حذف التعليق");
        }

        /// <summary>The approval requests waiting for the caller's answer.</summary>
        static IEnumerable<Approval> OpenRequests(Req r) => r.S.Approvals.Where(x => x.ApproverId == r.User.Id && x.Status == 0);

        /// <summary>The assignment that waits for this request's answer.</summary>
        static Assignment PendingOf(Store s, Approval ap) => s.Assignments.FirstOrDefault(x => x.TaskId == ap.TaskId && x.UserId == ap.UserId && x.Pending && !x.Deleted);

        static List<object> WaitingApprovals(Req r) => OpenRequests(r).Where(x => r.S.TaskById(x.TaskId) != null)
            .OrderByDescending(x => x.Date).Select(x => (object)new
            {
                Id = x.Id, TaskId = (int?)x.TaskId, UserId = (int?)x.UserId, title = r.S.TaskById(x.TaskId).Title, Assigneddate = (DateTime?)x.Date,
                OwnerName = r.S.UserById(x.ById)?.Name, UserName = r.S.UserById(x.UserId)?.Name, ISApproved = false,
            }).ToList();

        static Reply Approve(Req r, int id)
        {
            var ap = OpenRequests(r).FirstOrDefault(x => x.Id == id) ?? OpenRequests(r).FirstOrDefault(x => x.TaskId == id);
            if (ap == null) return Reply.Fail("This request doesn't exist", "هذا الطلب غير موجود");
            ap.Status = 1;
            var t = r.S.TaskById(ap.TaskId);
            var a = PendingOf(r.S, ap);
            if (a != null) { a.Pending = false; a.Assigned = Now(); a.Changed = Now(); }
            if (t != null)
            {
                Notify(r.S, ap.UserId, r.User, "2", $"New task: {t.Title}", taskType: "2", taskId: t.Id, userId: ap.UserId);
                Notify(r.S, ap.ById, r.User, "2", $"{r.User.Name} approved \"{t.Title}\" for {r.S.UserById(ap.UserId)?.Name}", taskType: "1", taskId: t.Id, userId: ap.UserId);
            }
            return Reply.Ok("", "Request approved", "تمت الموافقة على الطلب");
        }

        static Reply Reject(Req r, int taskId, int userId, string reason)
        {
            var ap = OpenRequests(r).FirstOrDefault(x => x.TaskId == taskId && x.UserId == userId) ?? OpenRequests(r).FirstOrDefault(x => x.Id == taskId);
            if (ap == null) return Reply.Fail("This request doesn't exist", "هذا الطلب غير موجود");
            ap.Status = 2; ap.Reason = reason;
            var a = PendingOf(r.S, ap);
            if (a != null) { a.Deleted = true; a.Changed = Now(); }
            var t = r.S.TaskById(ap.TaskId);
            Notify(r.S, ap.ById, r.User, "2", $"{r.User.Name} rejected \"{t?.Title}\" for {r.S.UserById(ap.UserId)?.Name}: {reason}", taskType: "1", taskId: ap.TaskId, userId: ap.UserId);
            return Reply.Ok("", "Request rejected", "تم رفض الطلب");
        }

        /// <summary>An attachment as the app keeps it: Id the file (the cache's key), TaskId the task (the cache is read per task), TaskAttchmentId the file (what delete sends).</summary>
        static object AttachRow(Attachment x) => new { Id = x.Id, TaskId = x.TaskId, TaskAttchmentId = x.Id, filePath = x.Path, Filetype = x.FileType, Pic = (string)null };

        static Reply Upload(Req r)
        {
            var t = r.S.TaskById(TaskIdOf(r.S, r.Int("TaskId", "taskId", "tid", "id")));
            if (t == null) return NoTask();
            var file = r.Files.FirstOrDefault();
            var bytes = file.Bytes ?? FromBase64(r.Str("stream", "Stream", "file", "bytes", "ServerFileStram"));
            if (bytes == null) return Reply.Fail("No file was sent", "لم يتم إرسال ملف");
            var name = r.Str("filePath", "FilePath", "fileName", "FileName") ?? file.FileName ?? "";
            var ext = Path.GetExtension(name);
            var type = r.Str("Filetype", "FileType", "fileType") ?? "file";
            if (string.IsNullOrEmpty(ext)) ext = type.Equals("Voice", StringComparison.OrdinalIgnoreCase) ? ".mp3" : type.Equals("file", StringComparison.OrdinalIgnoreCase) ? ".bin" : ".jpg";
            var x = new Attachment { Id = r.S.NextId(), TaskId = t.Id, ById = r.User.Id, FileType = type };
            x.Path = Keep(r.S, "Attachments", $"/tasks/{t.Id}/{x.Id}{ext}", bytes);
            r.S.Attachments.Add(x);
            if (t.OwnerId != r.User.Id)
                Notify(r.S, t.OwnerId, r.User, "2", $"{r.User.Name} attached a file to \"{t.Title}\"", taskType: "1", taskId: t.Id, userId: r.User.Id);
            return Reply.Ok(new[] { AttachRow(x) }, "Attachment uploaded", "تم رفع المرفق");
        }

        static Reply DeleteAttachment(Req r)
        {
            var x = r.S.Attachments.FirstOrDefault(a => a.Id == r.Int("ID"));
            if (x == null) return Reply.Fail("This attachment doesn't exist", "المرفق غير موجود");
            var t = r.S.Tasks.FirstOrDefault(k => k.Id == x.TaskId);
            if (x.ById != r.User.Id && t?.OwnerId != r.User.Id) return Reply.Fail("Only the task's creator can delete its attachments", "حذف المرفقات لمنشئ المهمة فقط");
            r.S.Attachments.Remove(x);
            r.S.RemoveFile("/Attachments" + x.Path);
            return Reply.Ok("", "Attachment deleted", "تم حذف المرفق");
        }

        static Reply NotificationList(Req r) => Reply.Ok(r.S.Notifications.Where(n => n.ToUserId == r.User.Id).OrderByDescending(n => n.Id).Select(n => new
        {
            NotificationPanelID = n.Id, ActionType = n.ActionType, IdFrom = n.IdFrom, FromName = n.FromName, GroupId = n.GroupId, GroupTitle = n.GroupTitle,
            TaskType = n.TaskType, TaskId = n.TaskId, UserId = n.UserId, Message = n.Text, NotificationDate = n.Date, NotificationState = n.Seen ? 2 : 1,
        }).ToList());

        /// <summary>Stores a notification for one user. ActionType: 0 private chat, 1 group chat, 2 task, 3 task chat, 4 approval request;
        /// TaskType: "1" a task the receiver assigned to UserId, "2" a task assigned to the receiver.</summary>
        static void Notify(Store s, int to, User from, string action, string text, int? groupId = null, string groupTitle = null,
            string taskType = null, int? taskId = null, int? userId = null)
        {
            s.Notifications.Add(new Notification
            {
                Id = s.NextId(), ToUserId = to, ActionType = action, IdFrom = from?.Id, FromName = from?.Name, GroupId = groupId, GroupTitle = groupTitle,
                TaskType = taskType, TaskId = taskId, UserId = userId, Text = text, Date = Now(),
            });
        }
    }
}

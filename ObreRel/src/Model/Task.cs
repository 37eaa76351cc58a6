/*
 * Declares entity classes built around tasks. BaseTable carries a shared id, bilingual names,
 * timestamps and an IsDeleted flag, and the Branch, Management and Department chain is built on
 * it. Tasks come with comments, chats, assignments and to-do records. Children point to parents
 * through an id plus a virtual reference, and parents list their children; nothing here fills or
 * checks these links. No class carries sqlite-net attributes, even though the namespace is
 * imported.
 */
using System;
using System.Collections.Generic;
using SQLite;
namespace ObreRel.Model
{
    /// <summary>
    /// Abstract, so only subclasses are created; Branch, Management, Department and the top-level
    /// Country each inherit all six of these properties.
    /// </summary>
    public abstract class BaseTable
    {

        public int Id { get; set; }
        public string ArName { get; set; }
        public string EnName { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public bool IsDeleted { get; set; }
    }
    public class Branch:BaseTable
    {
        public int? CompanyId { get; set; }
        public virtual List<Management> Managements { get; set; }
        /// <summary>
        /// Branch, Management and Department each add their own mangId next to the inherited Id.
        /// </summary>
        public int? mangId { get; set; }
        

        }
    public class Management : BaseTable
    {
        public int? BranchId { get; set; }
        public virtual Branch Branch { get; set; }
        /// <summary>
        /// The property is named Managements, but its element type is Department, so it holds the
        /// level below Management.
        /// </summary>
        public virtual List<Department> Managements { get; set; }
        public int? mangId { get; set; }
        }


    public class Department : BaseTable
    {
        public int? ManagementId { get; set; }
        public virtual Management Management { get; set; }
        public int? mangId { get; set; }
    }
    public class Tasks
    {
        public int Id { get; set; }
        public int? OwnerId { get; set; }
        public int? RefernceTask { get; set; }
        public int? RefernceProject { get; set; }
        public int? RefernceBackLog { get; set; }
        public string title { get; set; }
        public string Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool? Accept { get; set; }
        public DateTime? AcceptDate { get; set; }
        public bool? rejected { get; set; }
        public DateTime? rejectedDate { get; set; }
        public bool? Seen { get; set; }
        public DateTime? SeenDate { get; set; }

      
        public int? NumOfNews { get; set; }
        public bool? Rnew { get; set; }
        public int? NumOfReject { get; set; }
        public double? TaskAmeter { get; set; }
        public State State { get; set; }
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// TaskType and Priority are declared nullable, so unset means null; State has no ? and
        /// follows its own type's default.
        /// </summary>
        public TaskType? TaskType { get; set; }
        public int? RequestTaskId { get; set; }

        public double? Budjet { get; set; }

      public Priority?  Priority { get; set; }
    }
    public class Comment
    {

        public int Id { get; set; }
        public int? TaskId { get; set; }
        public virtual Tasks Tasks { get; set; }
        public int? AccountIdFrom { get; set; }
        public int? AccountIdTo { get; set; }
        public string CommentText { get; set; }
        public DateTime? DateOfComment { get; set; }
        public bool IsDeleted { get; set; }
    }
    public class Chat
    {

        public int Id { get; set; }
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// Chat and ChatMessage use plain int account ids, so an unset sender or receiver reads 0,
        /// whereas Comment uses int? and reads null.
        /// </summary>
        public int AccountIdFrom { get; set; }
        public int AccountIdTo { get; set; }
        public virtual List<ChatMessage> ChatMessages { get; set; }
    }
    public class ChatMessage
    {

        public int Id { get; set; }
        /// <summary>
        /// ChatId is mirrored by the Chat reference and by Chat.ChatMessages; these three are not
        /// kept in sync by this code.
        /// </summary>
        public int ChatId { get; set; }
        public virtual Chat Chat { get; set; }
        public string Message { get; set; }
        public DateTime? MessageDate { get; set; }
        public int AccountIdFrom { get; set; }
        public int AccountIdTo { get; set; }
    }
    public class TasksRefernce
    {
        public int TasksRefernceId { get; set; }
        public int TaskId { get; set; }
        public virtual Tasks Task { get; set; }
        public int UserId { get; set; }
        public DateTime? DateOfAssign { get; set; }
        /// <summary>
        /// percentComplete and PercentAmeter are float?, while Tasks.TaskAmeter is double?, so
        /// copying a double into them needs an explicit cast.
        /// </summary>
        public float? percentComplete { get; set; }
    }
    public class ToDoList
    {
        public int ToDoListId { get; set; }
        public int Id
        {
            get;
            set;
        }
        public virtual Tasks Tasks { get; set; }
        public string ToDoTextAR { get; set; }
        public string ToDoTextEn { get; set; }
        public float? PercentAmeter { get; set; }
    }
    public class ToDoListRefernce
    {
        public int ToDoListRefernceId { get; set; }
        public int ToDoListId { get; set; }
        public virtual ToDoList ToDoList { get; set; }
        public int UserId
        {
            get;
            set;
        }
        public State State { get; set; }
        public float? percentComplete { get; set; }
    }
        /// <summary>
        /// Top-level ObreRel.Model.Country, with the BaseTable properties plus CountryCode; it is a
        /// different type from the nested CompanyRegisterSettings.Country.
        /// </summary>
        public class Country : BaseTable
        {
            public string CountryCode { get; set; }
       }
}

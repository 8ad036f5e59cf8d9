using JaltaLin.Contracts;
using System;
using System.Collections.Generic;

namespace JaltaLin.API.Contracts.ToDoTask
{
    public class ToDoTaskContract
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Notes { get; set; }

        public bool Important { get; set; }

        public DateTimeOffset? DueDate { get; set; }
        
        public Guid? UnitId { get; set; }

        public bool FamilyToOrgVisibility { get; set; }
        public bool FamilyVisibility { get; set; }

        public bool Deleted { get; set; }

        public IntervalTypes IntervalType { get; set; }

        public Guid? OrganizationId { get; set; }        

        /// <summary>
        /// The creation and modification audit fields each pair a nullable organization user id
        /// with a name string, and the modification time is nullable as well.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; }
        public Guid? CreatedByOrganizationUserId { get; set; }
        public string CreatedByOrganizationUser { get; set; }

        public DateTime? LastModifiedAtUtc { get; set; }
        public Guid? LastModfiedByOrganizationUserId { get; set; }
        public string LastModfiedByOrganizationUser { get; set; }

        public bool ReadOnly { get; set; }

        public bool JournalEntryRequiredOnStatusChange { get; set; }
    }

    public class ToDoTaskInfoContract
    {
        public Guid Id { get; set; }

        public Guid ToDoTaskId { get; set; }

        public DateTime? ToDoTaskDueDate { get; set; }

        public bool Deleted { get; set; }

        public DateTimeOffset? ConfirmedAt { get; set; }

        public Guid? ConfirmedByOrganizationUserId { get; set; }

        public string ConfirmedByOrganizationUser { get; set; }

        public IEnumerable<ToDoTaskInfoProfileContract> ToDoTaskInfoProfiles { get; set; }

        public IEnumerable<ToDoTaskInfoUserContract> ToDoTaskInfoUsers { get; set; }

        public ToDoTaskJournalBaseContract ToDoTaskJournalEntry { get; set; }
    }

    public class ToDoTaskInfoProfileContract
    {
        public Guid Id { get; set; }

        public Guid ProfileId { get; set; }

        public string ProfileName { get; set; }

        public Guid ToDoTaskInfoId { get; set; }

        public bool Deleted { get; set; }
    }

    public class ToDoTaskInfoUserContract
    {
        public Guid Id { get; set; }

        public Guid ToDoTaskInfoId { get; set; }

        public Guid? OrganizationUserId { get; set; }

        public string OrganizationUserName { get; set; }

        public Guid? UserPositionId { get; set; }

        public string UserPositionName { get; set; }

        public bool Deleted { get; set; }
    }

    public class ToDoTaskJournalBaseContract
    {
        public string Entry { get; set; }
    }

    /// <summary>
    /// Paging is driven by PageNumber and PageSize, and UnitIds is null unless it is set, so code
    /// reading the filter has to handle a missing unit list.
    /// </summary>
    public class ToDoTaskQueryFilter
    {        
        public Guid? AssignedToUser { get; set; }

        public bool Regular { get; set; }

        public bool ImportantOnly { get; set; }

        public ToDoTasksSortOrder SortOrder { get; set; }

        public bool NotDoneOnly { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; }

        public IEnumerable<Guid> UnitIds { get; set; }
    }

    public class ToDoTaskStatusContract : ToDoTaskContract
    {
        public DateTimeOffset? ConfirmedAt { get; set; }

        public string ConfirmedByUser { get; set; }

        public Guid? ToDoTaskInfoId { get; set; }
    }

    /// <summary>
    /// Adds profile, carer and position assignment lists, typed from
    /// JaltaLin.Contracts.EventContract, on top of the status and confirmation fields.
    /// </summary>
    public class ToDoTaskWithAssignmentContract : ToDoTaskStatusContract
    {
        public IEnumerable<JaltaLin.Contracts.EventContract.ProfileAssignmentBase> ProfileAssignment { get; set; }
        public IEnumerable<JaltaLin.Contracts.EventContract.CarerAssignment> CarerAssignment { get; set; }
        public IEnumerable<JaltaLin.Contracts.EventContract.PositionAssignment> PositionAssignment { get; set; }
    }

    public class ToDoTaskWithInfoContract : ToDoTaskContract
    {
        public ToDoTaskInfoContract ToDoTaskInfo { get; set; }
    }
}

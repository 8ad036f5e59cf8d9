/*
 * Module identifiers with explicit, contiguous values from 0 to 23. Because each value is written
 * out, reordering the members leaves the numbers unchanged.
 */
using System;

namespace JaltaLin.Contracts
{
    public enum CyvimexModules
    {
        /// <summary>
        /// Authentication takes zero, so it is also the default value.
        /// </summary>
        Authentication = 0,
        Journal = 1,
        Calendar = 2,
        Photos = 3,
        Guestbook = 4,
        Notes = 5,
        Profiles = 6,
        Presence = 7,
        InfoCards = 8,
        ADL = 9,
        LifeStory = 10,
        Roles = 11,
        Users = 12,
        BasicInfo = 13,
        Security = 14,
        Progress = 15,
        CalendarImages = 16,
        CalendarJournal = 17,
        IndividualPlan = 18,
        OpenDashboard = 19,
        ToDoTask = 20,
        ToDoTaskJournal = 21,
        Attendance = 22,
        ProfileSettingsTemplates = 23
    };
}

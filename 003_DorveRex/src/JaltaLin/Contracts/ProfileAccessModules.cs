/*
 * Modules from 0 to 14, starting at an explicit zero. Values differ from same-named CyvimexModules
 * members: for example, Photos is 4 here but 3 there.
 */
using System;

namespace JaltaLin.Contracts
{
    public enum ProfileAccessModules
    {
        Profiles = 0,
        Notes,
        Calendar,
        FamilyCarers,
        Photos,
        Guestbook,
        InfoCards,
        Journal,
        ExternalJournal,
        LifeStory,
        ADL,
        IndividualPlan,
        Presence,
        Diplomas,
        Progress
    };
}

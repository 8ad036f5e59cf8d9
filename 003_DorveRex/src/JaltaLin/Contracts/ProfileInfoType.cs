using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// Explicit values 0 to 4, unlike CyvimexModules, where LifeStory is 10.
    /// </summary>
    public enum ProfileInfoType
    {
        LifeStory = 0,
        ADL = 1,
        BasicInfo = 2,
        Progress = 3,
        IndividualPlan = 4
    }
}

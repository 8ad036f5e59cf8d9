using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// An event image of a profile, or of the organisation when InstitutionImage is set.
    /// </summary>
    public class EventImageContract
    {
        public Guid Id { get; set; }
        public Guid? ProfileId { get; set; }
        public bool InstitutionImage { get; set; }
        public bool Deletable { get; set; }
        public bool Deleted { get; set; }
    }
}

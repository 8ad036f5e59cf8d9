/*
 * Summarizes one questionnaire: its set, title, timestamps and lock state; Locked and
 * LockedFromTimestamp are separate and nothing here keeps them consistent.
 */
using System;

namespace JaltaLin.Contracts
{
    public class QuestionnaireContract
    {
        public Guid? ProfileInfoValueSetId { get; set; }
        public int SetId { get; set; }
        public string Title { get; set; }
        public DateTime? TimeStamp { get; set; }
        public DateTime? LockedFromTimestamp { get; set; }
        public bool Locked { get; set; }
    }
}

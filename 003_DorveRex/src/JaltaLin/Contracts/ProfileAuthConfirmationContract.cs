/*
 * Records an identity document for a profile: its type, number, optional issue and expiry dates, a
 * comment and an integer Orientation.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileAuthConfirmationContract
    {
        public Guid ProfileId { get; set; }

        public AuthDocumentTypes DocumentType { get; set; }

        public string DocumentNo { get; set; }

        public DateTime? DocumentExpiryDate { get; set; }
        public DateTime? DocumentIssueDate { get; set; }

        public string Comment { get; set; }

        public int Orientation { get; set; }
    }
}

using System;

namespace JaltaLin.Contracts
{
    /// <summary>
    /// An outside organisation an entry can be shared with; Selected marks the ones it is.
    /// </summary>
    public class CommunicationLogOrganizationContract
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}

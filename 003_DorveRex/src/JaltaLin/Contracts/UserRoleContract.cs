/*
 * Pairs a role's string id with an optional location id.
 */
using System;

namespace JaltaLin.Contracts
{
    public class UserRoleContract
    {
        public string Id { get; set; }
        public Guid? LocationId { get; set; }
    }
}

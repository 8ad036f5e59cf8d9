/*
 * Carries a profile's id together with its first, middle, last and short name strings.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileBasicContract
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string ShortName { get; set; }
    }
}

/*
 * Carries a command name with one integer parameter, aimed at a profile and a user identified by
 * Guid.
 */
using System;

namespace JaltaLin.API.Contracts
{
    public class CommandContract
    {
        public string Command { get; set; }

        public int CommandParam { get; set; }

        public Guid ProfileId { get; set; }

        public Guid UserId { get; set; }
    }
}

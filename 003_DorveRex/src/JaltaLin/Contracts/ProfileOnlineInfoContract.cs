/*
 * Pairs a profile id with a nullable minutes-since-contacted count.
 */
using System;

namespace JaltaLin.Contracts
{
    public class ProfileOnlineInfoContract
    {
        public Guid Id { get; set; }
        public int? MinutesSinceContacted { get; set; }
    }
}

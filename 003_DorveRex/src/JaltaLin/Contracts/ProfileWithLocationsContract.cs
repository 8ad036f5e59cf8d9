/*
 * Extends ProfileContract with a list of location ids and a list of location names, which the
 * constructor starts as empty lists so they are never null unless reassigned.
 */
using System;
using System.Collections.Generic;

namespace JaltaLin.Contracts
{
    public class ProfileWithLocationsContract : ProfileContract
    {
        public IEnumerable<Guid> LocationIds;

        public IEnumerable<string> LocationNames;

        public ProfileWithLocationsContract()
        {
            LocationIds = new List<Guid>();

            LocationNames = new List<string>();
        }
    }
}

/*
 * Links one carer to an event occurrence; several rows may share the same EventInfoId.
 */
using SQLite;
using System;

namespace DorveRex.Core.LocalModel
{
    public class EventInfoUserModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        
        [Indexed(Unique = false)]
        public Guid EventInfoId { get; set; }

        public Guid CarerId { get; set; }
    }
}

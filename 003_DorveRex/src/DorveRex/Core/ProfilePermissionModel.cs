/*
 * Records one permission string for one profile as an auto-numbered table row.
 */
using SQLite;
using System;

namespace DorveRex.Core
{
    public class ProfilePermissionModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Permission { get; set; }

        public Guid ProfileId { get; set; }
    }
}

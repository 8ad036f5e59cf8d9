/*
 * Records one permission string for one user as an auto-numbered table row.
 */
using System;
using SQLite;

namespace DorveRex.Core
{
	public class GlobalPermissionModel
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		public string Permission { get; set; }

		public Guid UserId { get; set; }
	}
}

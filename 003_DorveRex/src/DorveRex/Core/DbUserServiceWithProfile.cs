using System;

namespace DorveRex.Core
{
	/// <summary>
	/// Набор сервиса доступа к базе с профилем. Профиль может быть нулевым
	/// </summary>
	public class DbUserServiceWithProfile
	{
		/// <summary>
		/// Сервис доступа к базе
		/// </summary>
		public IDBUserService DbUserService { get; set; }
		/// <summary>
		/// Идентификатор профиля
		/// </summary>
		public Guid? ProfileId { get; set; }
	}
}

/*
 * Signs stored user logins in on a background task and packs the resulting user service, with
 * refresh-token status per profile, into an AutoLoginResult. Configuration.Current.DisplayOnly
 * picks the path. The connect path authenticates only the first stored login. The display path
 * authenticates every login that carries a display profile and merges the selected profiles into
 * one MultiUserService. Both paths read the logins from Configuration.Current and return null when
 * none are stored.
 */
using DorveRex.Core.DBWrappper;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveRex.Core
{
    public class AutoLogin 
    {
        public Task<AutoLoginResult> Login(IDBGlobalService globalService)
        {
            // The work runs on the thread pool, and the returned task completes with null when no
            // logins exist.
            return Task.Run(() =>
            {
                if (Configuration.Current.DisplayOnly)
                {
                    return AutoLoginDisplay(globalService);
                }

                return AutoLoginConnect(globalService);
            });
        }

		private AutoLoginResult AutoLoginConnect(IDBGlobalService globalService)
		{
			var logins = Configuration.Current.GetUserLogins();
            if (!logins.Any())
            {
                return null;
            }

            // Only the first stored login is used on this path; any others are ignored, and the
            // token list stays empty.
            var dbService = globalService.AutoAuthenticateAsync(logins.First());

            return new AutoLoginResult
            {
                DbService = dbService,
                RefreshTokenInfos = new List<AutoLoginResult.RefreshTokenInfo>{}
          };
		}

		private AutoLoginResult AutoLoginDisplay(IDBGlobalService globalService)
		{
			var logins = Configuration.Current.GetUserLogins();
            if (!logins.Any())
            {
                return null;
            }

            MultiUserService multiUserService = null;
            var refreshTokenInfos = new List<AutoLoginResult.RefreshTokenInfo>();

            foreach (var login in logins)
            {
                // Logins without a display profile are skipped, as are those whose authentication
                // returns null.
                if (login.DisplayProfileId != null)
                {
                    var lgService = globalService.AutoAuthenticateAsync(login);
                    if (lgService != null)
                    {
                        refreshTokenInfos.Add(
                            new AutoLoginResult.RefreshTokenInfo
                            {
                                ProfileId = login.DisplayProfileId.Value,
                                DisplayName = login.DisplayName,
                                RefreshTokenValid = lgService.CheckRefreshToken()
                            });

                        // The first authenticated profile seeds the MultiUserService and each
                        // later one is added to it. If no login qualifies, DbService stays null
                        // and the token list is empty.
                        if (multiUserService == null)
                        {
                            multiUserService = new MultiUserService(lgService.SelectProfile(login.DisplayProfileId.Value));
                        }
                        else
                        {
                            multiUserService.AddUserProfile(lgService.SelectProfile(login.DisplayProfileId.Value));
                        }
                    }
                }
            }

            return new AutoLoginResult
            {
                DbService = multiUserService,
                RefreshTokenInfos = refreshTokenInfos
            };
		}


		public class AutoLoginResult
        {
            public IDBUserService DbService { get; set; }

            public IEnumerable<RefreshTokenInfo> RefreshTokenInfos { get; set; }

			/// <summary>
			/// Auto-Login is only possible if the refresh token still works
			/// </summary>
			public class RefreshTokenInfo
			{
				public Guid ProfileId { get; set; }

				public string DisplayName { get; set; }

				public bool RefreshTokenValid { get; set; }
			}
		}
    }
}

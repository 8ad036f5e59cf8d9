/*
 * Selects profiles with no user interaction: the action is posted to the main thread and not
 * awaited, and selection returns the profile's DefaultSingleProfile as an already completed task.
 */
using System;
using System.Threading.Tasks;
using Cyvimex;
using Cyvimex.Common.Video.Interfaces;
using DorveRex.Core.Interfaces;
using DorveRex.Core.Utility;
using JaltaLin.Contracts;
using DorveRex.Core;

namespace DorveRex.Core
{
	public class ProfileSelector : IInteractiveProfileSelector
	{
		public virtual void RunOnSelectedProfile(Profile profile, Action<Profile> action)
		{
			Dependentor.Platform.GlobalInstance.BeginInvokeOnMainThread(() => action.Invoke(profile));
		}

		public virtual async Task<SingleProfile> SelectProfile(Profile profile)
		{
			return await Task.FromResult(profile.DefaultSingleProfile);
		}
	}
}
